/*
 * Chooses the assessor from the page's stored type, and repeatable exercises, one-time exercises
 * and presentations each get their own subclass. A page that can't be loaded or has any other type
 * yields null, which AssessController returns without assessing.
 */
using System;
using DORDANOR.data;
using DORDANOR.data.course;
using DORDANOR.data.course.items;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers.Course.Learn
{
    
    public static class AssessItemFactory
    {
        public static AssessItem Create(MainController ctrl, AssessContext ctx)
        {
            EntityPage ePage = new EntityPage();
            if (!ePage.Load(ctx.CourseId, ctx.PageNum))
                return null;
            
            switch (ePage.Type)
            {
                case ITEM_TYPE.EXERCISE_REPEATIBLE:
                    return new AssessItemExRepeatable(ctrl, ctx);
                case ITEM_TYPE.EXERCISE_ONCE:
                    return new AssessItemExOnce(ctrl, ctx);
                case ITEM_TYPE.PRESENTATION:
                    return new AssessItemPresentation(ctrl, ctx);

                default:
                    return null;
            }
        }
    }
}
