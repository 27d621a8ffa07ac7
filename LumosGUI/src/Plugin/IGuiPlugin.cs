/*
 * Contract for a disposable GUI plugin: it is set up through initializePlugin with a plugin
 * context, takes project load, save and close calls plus connection events, and reports unsaved
 * changes through Dirty.
 */
using LumosLIB.Kernel.Plugin;
using Lumos.GUI.Run;
using LumosLIB.Attributes;
using System;

namespace Lumos.GUI.Plugin
{
    [AssemblyScanInterface]
    public interface IGuiPlugin : IPlugin, IDisposable
    {
        void initializePlugin(IGuiPluginContext context);
        
        bool Dirty { get; }
        
        void loadProject(LumosGUIIOContext context);
        
        void saveProject(LumosGUIIOContext context);
     
        void closeProject(LumosGUIIOContext context);
        
        void connectionClosing();
        
        void connectionEstablished();
    }
}
