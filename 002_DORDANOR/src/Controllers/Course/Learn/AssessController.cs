/*
 * Runs one grading step: the factory picks an assessor for the page's type, the assessor writes
 * its changes, and the caller gets it back to read Result, or null when nothing was assessed.
 */
using DORDANOR.data;
using DORDANOR.data.course;
using DORDANOR.data.course.items;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers.Course.Learn
{
    public class AssessController : Controller
    {
        public AssessController(MainController ctrl)
            : base(ctrl)
        {
        }
        
        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }

        public AssessItem Assess(AssessContext ctx)
        {
            AssessItem item = AssessItemFactory.Create(ctrl, ctx);
            if (item != null)
                item.Assess();

            return item;
        }
    }
}
