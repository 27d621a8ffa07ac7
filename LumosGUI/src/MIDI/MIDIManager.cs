/*
 * Keeps a single shared manager that collects every concrete DeviceRule subclass reported by
 * assembly scanning and owns the device and MIDI information objects. The manager also persists
 * rule sets in the project's MidiSettings.xml config resource. Initialization registers it as an
 * assembly listener, then creates both information objects and starts only the device one;
 * shutdown disposes both. Project save, load and close act only while a connection exists. When a
 * connection is established with a project already loaded, the current rule sets are cleared and
 * reloaded from the resource.
 */
using Lumos.GUI.AssemblyScan;
using Lumos.GUI.Connection;
using Lumos.GUI.Project;
using Lumos.GUI.Run;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.AssemblyScan;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using LumosLIB.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ResourceManager = Lumos.GUI.Resource.ResourceManager;

namespace Lumos.GUI.MIDI
{
  public class MIDIManager : AbstractManagerAndService, IAssemblyListener, IGuiProjectManager, IGuiManager, IManager
  {
    private DeviceInformation _deviceInformation;
    private MidiInformation _midiInformation;
    private readonly List<System.Type> _deviceRuleTypes = new List<System.Type>();

    /// <summary>
    /// Shared by Load for the existence check and read, and by Save for the resource name, so both
    /// always address the same config entry.
    /// </summary>
    private static readonly LumosResourceMetadata myMetaData = new LumosResourceMetadata("MidiSettings.xml", ELumosResourceType.CONFIG);

    private MIDIManager()
    {
    }

    private static readonly MIDIManager _instance = new MIDIManager();

    public static MIDIManager getInstance() => _instance;

    #region IAssemblyListener

    System.Type[] IAssemblyListener.ListeningTypes => new[] {typeof(DeviceRule)};

    void IAssemblyListener.scanNewType(System.Type t, EAssemblyType type)
    {
      // Only instantiable classes are kept, so abstract intermediate rule types never appear in
      // DeviceRuleTypes.
      if (t.IsClass && !t.IsAbstract && ReflectionTools.inherritsType(t, typeof(DeviceRule)))
      {
        _deviceRuleTypes.Add(t);
      }
    }

    void IAssemblyListener.typeRemoved(System.Type t, EAssemblyType type)
    {
      // RemoveAll drops every matching entry, so a type that was reported twice is fully removed.
      _deviceRuleTypes.RemoveAll((j) => j == t);
    }

    #endregion

    #region IManager

    void IManager.initialize()
    {
      AssemblyManager.getInstance().registerAssemblyListener(this);
      _deviceInformation = new DeviceInformation();
      _midiInformation = new MidiInformation();
      _deviceInformation.Start();

      initializeManager();
    }

    void IManager.shutdown()
    {
      shutdownManager();
      // Null-conditional calls let shutdown run even if initialize never created these objects.
      _deviceInformation?.Dispose();
      _midiInformation?.Dispose();
    }

    ReadOnlyCollection<System.Type> IManager.ManagerDependencies
    {
      get
      {
        var deps = new List<System.Type>();
        deps.Add(typeof(AssemblyManager));
        return deps.AsReadOnly();
      }
    }

    bool IManager.IsInitialized => base.IsInitialized;

    #endregion

    /// <summary>
    /// Reports changes unconditionally rather than tracking edits.
    /// </summary>
    bool IGuiProjectManager.Dirty => true;

    void IGuiProjectManager.saveProject(LumosGUIIOContext context)
    {
      // With no connection nothing is written; the same guard skips load and close below.
      if (!ConnectionManager.getInstance().Connected) return;
      Save();
    }

    void IGuiProjectManager.loadProject(LumosGUIIOContext context)
    {
      if (!ConnectionManager.getInstance().Connected) return;
      Load();
    }

    void IGuiProjectManager.closeProject(LumosGUIIOContext context)
    {
      if (!ConnectionManager.getInstance().Connected) return;
      Close();
    }

    void IGuiProjectManager.connectionClosing(LumosGUIIOContext ctx)
    {
    }

    void IGuiProjectManager.connectionEstablished(LumosGUIIOContext ctx)
    {
      if (ProjectManager.getInstance().IsProjectLoaded)
      {
        // Clearing first keeps Load from appending a second copy of each rule set.
        Close();
        Load();
      }
    }

    private void Close()
    {
      // Iterates over a copy because removing from the collection while enumerating it would
      // throw.
      var ruleSets = new List<RuleSet>(MidiInfo.RuleSets);
      foreach (var ruleSet in ruleSets)
      {
        MidiInfo.RuleSets.Remove(ruleSet);
      }
    }

    private void Load()
    {
      // find resource.
      if (ResourceManager.getInstance().existsResource(EResourceType.CONFIG, myMetaData))
      {
        var resource = ResourceManager.getInstance().loadResource(
          EResourceAccess.PROJECT, EResourceType.CONFIG, myMetaData);
        var mngdCfg = resource.ManagedData;

        // Each child named RuleSet matches the items Save writes; a null result from RuleSet.Load
        // is skipped, so unreadable entries are dropped.
        foreach (ManagedTreeItem child in mngdCfg.GetChildren("RuleSet"))
        {
          var ruleSet = RuleSet.Load(child);
          if (ruleSet != null)
          {
            MidiInfo.RuleSets.Add(ruleSet);
          }
        }
      }
    }

    private void Save()
    {
      var midi = new ManagedTreeItem("MidiSettings");

      foreach (RuleSet rs in MidiInfo.RuleSets)
      {
        var rsmti = new ManagedTreeItem("RuleSet");
        rs.Save(rsmti);
        midi.AddChild(rsmti);
      }

      // The tree is written under the metadata name, replacing whatever Load would read next time.
      var resource = new LumosResource(myMetaData.Name, midi);
      ResourceManager.getInstance().saveResource(EResourceType.CONFIG, resource);
    }

    public ReadOnlyCollection<System.Type> DeviceRuleTypes => _deviceRuleTypes.AsReadOnly();

    public DeviceInformation DeviceInfo => _deviceInformation;

    public MidiInformation MidiInfo => _midiInformation;
  }
}
