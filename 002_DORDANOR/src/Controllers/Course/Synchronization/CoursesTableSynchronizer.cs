/*
 * Refreshes the local course row from the first course element of the remote XML when the remote
 * copy, shifted by offset, is newer. It only updates: if the XML has no course element, or the
 * course id is not in the local table, nothing is written.
 */
using DORDANOR.Model.Databases.Entities;
using System;

namespace DORDANOR.Controllers.Course.Synchronization
{
    class CoursesTableSynchronizer : ITableSynchronizer
    {
        public void Synchronize(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            if(lc == null)
            {
                return;
            }
            XmlTagCourseParser parser = new XmlTagCourseParser(remoteXmlPath, lc.Guid);
            XmlTagCourse rcourse = parser.GetFirst<XmlTagCourse>();
            if (rcourse == null)
            {
                return;
            }
            // The update is made on a separately loaded entity, not on lc's in-memory course row.
            EntityCourse lcourse = new EntityCourse();
            if (!lcourse.Load(lc.CourseId))
            {
                return;
            }
            rcourse.Modified = rcourse.Modified.Add(offset);
            // Equal timestamps keep the local row; only a strictly newer remote copy wins.
            if (rcourse.Modified > lcourse.Modified)
            {
                // Copies the titles, people, description, exercise config, languages, type,
                // version and dates. Guid, OwnerId, Path, Logo, flags, RequiredAppVersion and
                // SubscribeDate keep their local values.
                lcourse.Title = rcourse.Title;
                lcourse.TitlePrefix = rcourse.TitlePrefix;
                lcourse.TitleSubtitle = rcourse.TitleSubtitle;
                lcourse.Author = rcourse.Author;
                lcourse.Translator = rcourse.Translator;
                lcourse.RightsOwner = rcourse.RightsOwner;
                lcourse.Description = rcourse.Description;
                lcourse.DefaultExerciseConfiguration = rcourse.DefaultExerciseConfig;
                lcourse.LangSource = rcourse.LanguageSource;
                lcourse.LangTaught = rcourse.LanguageTaught;
                lcourse.Type = rcourse.Type;
                lcourse.Version = rcourse.Version;
                lcourse.CreateDate = rcourse.CreateDate;
                lcourse.Modified = rcourse.Modified;
                lcourse.Update();
            }
        }
    }
}
