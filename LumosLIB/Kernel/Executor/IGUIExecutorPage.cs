/*
 * An executor page for the GUI: its ID, an editable name, its page number, an editable column
 * count, and the executors on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Executor
{
    public interface IGUIExecutorPage : ILookupable, IParameterable<ExecutorPageParameter>
    {
        string ID { get; }
        string Name { get; set; }
        uint PageNumber { get; }
        int ColumnCount { get; set; }
        ReadOnlyCollection<IGUIExecutor> GUIExecutors { get; }
    }
}
