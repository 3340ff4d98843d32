using System;

namespace GalraZo.Definition
{
    /// <summary>
    /// A queued command and its parameters; Parameters is null for a plain command.
    /// </summary>
    public class WorkItem
    {
        public string SqlCommand { get; set; }

        public IDataBaseParameter[] Parameters { get; set; }
    }

    /// <summary>
    /// Raised when queued work completes.
    /// </summary>
    public delegate void Completed(object sender, EventArgs e);
}
