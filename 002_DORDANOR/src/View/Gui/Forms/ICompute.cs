/*
 * Declares one long-running computation that reports progress through IProgress with
 * Downloader.ComputeProgressInfo values.
 */
using System;
using System.Windows.Forms;

using DORDANOR.Utils.Converters;
using DORDANOR.Views.Gui.Windows.config.courses;
using DORDANOR.Model.Databases;
using DORDANOR.Controllers.Course;
using DORDANOR.View.Gui.Forms;

namespace DORDANOR.View.Gui.Forms {
    public interface ICompute {
        void Compute( IProgress<Downloader.ComputeProgressInfo> progress );
    }
}
