/*
 * Defines the serializable command that two viewers exchange over the pipe: an action with a
 * loosely typed payload. It also defines a serializable column-and-direction record in the same
 * assembly, so the pipe's type binder accepts it as a payload.
 */
using System;

namespace Alvovio.Diag.Ui.Net4
{
    [Serializable]
    public class SortColumnCmdData
    {
        public String ColumnName;
        public bool bIsAscending;
    }
    
    [Serializable]
    public struct CompareCmd
    {
        public CompareCmdAction action;
        public Object data;

        public CompareCmd(CompareCmdAction action, Object data)
        {
            this.action = action;
            this.data = data;
        }
    }
}
