/*
 * Parameterless attribute with no members, so applying it only marks the target.
 */
using System;

namespace DORDANOR.Controllers
{
    class DebugerDisplayAttribute : Attribute
    {
        public DebugerDisplayAttribute()
        {

        }
    }
}
