/*
 * Synchronizes a course's trees and their nodes, skipping BASE courses. Trees are merged first:
 * each tree record newer than the local one after the offset shift replaces the guid, name, type
 * and default flag, and every local node of that tree is then deleted. Nodes are merged second
 * from the package's node records, keyed by course, tree number and page number. The order matters
 * because the node pass rebuilds the nodes that the tree pass just cleared.
 */
using DORDANOR.data.course;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Synchronize trees and tree nodes data from corresponding tables in course package.
    /// </summary>
    internal class TreesTableSynchronizer : ITableSynchronizer
    {
        /// <summary>
        /// Target course learning data synchronization.
        /// </summary>
        /// <param name="lc">Current learned course info.</param>
        /// <param name="remoteXmlPath">Package data Xml path.</param>
        /// <param name="offset">Offset of modified date/time of downloaded course time.</param>
        public void Synchronize(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            // Trees must be synchronized before nodes; running them the other way round would
            // delete the freshly merged nodes of any updated tree.
            synchronizeTrees(lc, remoteXmlPath, offset);
            synchronizeTreeNodes(lc, remoteXmlPath, offset);
        }

        private void synchronizeTrees(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            // A null lc or a BASE course ends each pass. This matches the tree number 0 that BASE
            // learned courses receive.
            if (lc == null || lc.Type == COURSE_TYPE.BASE) { return; }

            XmlTagCourseParser parser = new XmlTagCourseParser(remoteXmlPath, lc.Guid);

            IEnumerable<XmlTagTree> xTrees = parser.GetEnumerator<XmlTagTree>();

            foreach (XmlTagTree xTree in xTrees)
            {
                EntityTree tree = new EntityTree();
                bool contain = tree.Load(lc.CourseId, xTree.Number);

                xTree.Modified = xTree.Modified.Add(offset);

                // Only trees that pass this check lose their local nodes; unchanged trees keep
                // theirs.
                if (xTree.Modified > tree.Modified)
                {
                    tree.Guid = xTree.Guid;
                    tree.Name = xTree.TocName;
                    tree.Type = xTree.Type;
                    tree.IsDefault = xTree.IsDefault;
                    tree.Modified = xTree.Modified;

                    if (contain)
                    {
                        tree.Update();
                    }
                    else
                    {
                        tree.CourseId = lc.CourseId;
                        tree.Number = xTree.Number;
                        tree.Insert();
                    }

                    // to be updated tree has its tree nodes in synchronization file
                    // so clear previous tree node records
                    Database.GetProvider().ExecuteNonQuery(
                        string.Format("DELETE FROM TreeNodes WHERE CourseId={0} AND TreeNumber={1}",
                        tree.CourseId, tree.Number));
                } // if (xTree.Modified)
            } // foreach (xTree)
        }

        private void synchronizeTreeNodes(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            if (lc == null || lc.Type == COURSE_TYPE.BASE) { return; }

            // This pass opens a second parser over the same XML path.
            XmlTagCourseParser parser = new XmlTagCourseParser(remoteXmlPath, lc.Guid);

            IEnumerable<XmlTagTreeNode> xTreeNodes = parser.GetEnumerator<XmlTagTreeNode>();

            foreach (XmlTagTreeNode xTreeNode in xTreeNodes)
            {
                EntityTreeNode treeNode = new EntityTreeNode();
                bool contain = treeNode.Load(lc.CourseId, xTreeNode.TreeNumber, xTreeNode.PageNumber);

                xTreeNode.Modified = xTreeNode.Modified.Add(offset);

                // Only LT, RT and Depth are copied. Tree and page numbers form the key and are set
                // only on insert.
                if (xTreeNode.Modified > treeNode.Modified)
                {
                    treeNode.LT = xTreeNode.LT;
                    treeNode.RT = xTreeNode.RT;
                    treeNode.Depth = xTreeNode.Depth;
                    treeNode.Modified = xTreeNode.Modified;

                    if (contain)
                    {
                        treeNode.Update();
                    }
                    else
                    {
                        treeNode.CourseId = lc.CourseId;
                        treeNode.TreeNumber = xTreeNode.TreeNumber;
                        treeNode.PageNumber = xTreeNode.PageNumber;
                        treeNode.Insert();
                    }
                }
            }
        }//synchronizeTreeNodes
    }
}
