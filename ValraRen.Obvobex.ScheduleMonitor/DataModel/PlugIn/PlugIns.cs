/*
 * Loads the plug-in definitions once, on the first read of PlugInsByName, from every XML file in
 * each subfolder of the JobViewerPlugIns folder beside the running assembly. They are kept in a
 * dictionary sorted by definition name. The getter checks the field, then checks again under a
 * lock, so only one thread loads.
 */
using System;
using System.Collections.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.PlugIn
{
    public static class PlugIns
    {
        private static IDictionary<string, PlugIn> _PlugInsByName;

        public static IDictionary<string, PlugIn> PlugInsByName
        {
            get
            {
                if (_PlugInsByName == null)
                {
                    lock (_SyncLock)
                    {
                        if (_PlugInsByName == null)
                        {
                            LoadPlugIns();
                        }
                    }
                }
                return _PlugInsByName;
            }
        }

        private static void LoadPlugIns()
        {
            // The list is filled here and assigned once loading ends, so no other thread sees it
            // half filled; if loading fails it keeps any plug-ins already read and is not retried.
            IDictionary<string, PlugIn> plugIns = new SortedList<string, PlugIn>();
            try
            {
                foreach (string folder in System.IO.Directory.EnumerateDirectories(System.IO.Path.Combine(EnvironmentUtils.RunningAssemblyDirectory, "JobViewerPlugIns")))
                {
                    foreach (string filename in System.IO.Directory.GetFiles(folder, "*.xml"))
                    {
                        try
                        {
                            PlugIn plugIn = PlugIn.CreateFromXmlFile(filename);
                            // When two files give the same name, the first one read is kept and
                            // later ones are ignored.
                            if (!plugIns.ContainsKey(plugIn.Definition.Name))
                            {
                                plugIns.Add(plugIn.Definition.Name, plugIn);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format("Failed to load pluing file {0} : {1}", filename, ex.Message), ex);
                        }
                    }
                }
                _PlugInsByName = plugIns;
            }
            catch (Exception ex)
            {
                // A missing JobViewerPlugIns folder or any bad file lands here. The user sees a
                // message box, and the list stays as far as it was filled, empty if nothing was
                // read.
                _PlugInsByName = plugIns;
                System.Windows.Forms.MessageBox.Show(ex.Message, "Failed to load plugins");
            }
        }

        /// <summary>
        /// Set by the static initializer, so the lock object exists before the getter first uses
        /// it.
        /// </summary>
        private static object _SyncLock = new object();
    }
}
