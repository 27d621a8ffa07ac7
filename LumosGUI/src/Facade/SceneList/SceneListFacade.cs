using System;
using System.Collections.ObjectModel;
using System.Linq;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.SceneList;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Plugin;
using LumosLIB.GUI.Facade;
using Lumos.GUI.Facade.Scene;
using LumosLIB.GUI.Windows.Programmer;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel;
using Lumos.GUI.Facade.GUISession;
using LumosLIB.Tools;

namespace Lumos.GUI.Facade.SceneList
{
  /// <summary>
  /// Client-side view of one server cue list. Property reads go through a per-key cache and fall
  /// back to the server. Commands are sent by name through the GUI session and are dropped silently
  /// while disconnected.
  /// </summary>
  public class SceneListFacade : AbstractParameterableFacade<IGUISceneList, SceneListParameter>, ISceneListFacade
  {
    private static readonly ILumosLog log = LumosLogger.getInstance(typeof(SceneListFacade));

    private const string SCENES_CACHE = "GUIScenes";
    public static readonly string PARA_AUTOSCROLL = "Autoscroll";

    /// <summary>
    /// The topics below are built from ID, so reading ID here may already query the server and go
    /// through the reconnect retry.
    /// </summary>
    public SceneListFacade(IGUISceneList sceneList)
      : base(sceneList)
    {
      // Every wrapper listens on the topic "SceneList/<ID>" and differs only by message name. Each
      // handler casts the message to the type that matches its name, so a message of another type
      // under that name throws InvalidCastException.
      _sceneListStopped = new KernelEventWrapper<SceneListStoppedEventArgs>("SceneList/" + ID, "ScenelistStop",
        delegate (KernelEventWrapper<SceneListStoppedEventArgs> wrapper, IMessage message)
      {
        SceneListStopMessage m = (SceneListStopMessage)message;
        wrapper.raise(this, new SceneListStoppedEventArgs(m.SceneListID, m.Reset));
      });

      _sceneListStarted = new KernelEventWrapper<EventArgs>("SceneList/" + ID, "ScenelistStart",
        delegate (KernelEventWrapper<EventArgs> wrapper, IMessage message)
      {
        wrapper.raise(this, EventArgs.Empty);
      });

      _sceneListChanged = new KernelEventWrapper<ScenelistChangedEventArgs>("SceneList/" + ID, "ScenelistChanged",
        delegate (KernelEventWrapper<ScenelistChangedEventArgs> wrapper, IMessage message)
      {
        ScenelistChangedMessage m = (ScenelistChangedMessage)message;
        wrapper.raise(this, new ScenelistChangedEventArgs(m.ScenelistID, m.SceneIndex, m.SourceSceneIndex, m.SceneID, m.Type));
      });

      _sceneChanged = new KernelEventWrapper<SceneChangedEventArgs>("SceneList/" + ID, "SceneChanged",
        delegate (KernelEventWrapper<SceneChangedEventArgs> wrapper, IMessage message)
      {
        SceneChangedMessage m = (SceneChangedMessage)message;
        wrapper.raise(this, new SceneChangedEventArgs(m.SceneListID, m.CurrentIndex, m.NextIndex, m.FadeTime, m.DelayTime, m.Duration));
      });

      _fadePercentChanged = new KernelEventWrapper<SceneFadeEventArgs>("SceneList/" + ID, "FadeChanged",
        delegate (KernelEventWrapper<SceneFadeEventArgs> wrapper, IMessage message)
      {
        FadeChangedMessage m = (FadeChangedMessage)message;
        wrapper.raise(this, new SceneFadeEventArgs(m.FadeValueFormated, m.FadePercent, m.PercentToWait, m.FadeTimeLeft, m.DelayTimeLeft, m.SceneDurationLeft, m.SceneListID, m.SceneIndex) { Type = m.Type });
      });

      _sceneBypassed = new KernelEventWrapper<SceneBypassedEventArgs>("SceneList/" + ID, "SceneBypassed",
        delegate (KernelEventWrapper<SceneBypassedEventArgs> wrapper, IMessage message)
      {
        SceneBypassedMessage m = (SceneBypassedMessage)message;
        wrapper.raise(this, new SceneBypassedEventArgs(m.SceneListID, m.SceneID, m.SceneIndex, m.BypassedType));
      });
    }

    /// <summary>
    /// Base cleanup runs first, then the six kernel event wrappers are disposed. The plain events
    /// are cleared so UI handlers no longer keep this facade reachable.
    /// </summary>
    protected override void DisposeHook()
    {
      base.DisposeHook();

      if (_sceneListStopped != null) _sceneListStopped.Dispose();
      if (_sceneListStarted != null) _sceneListStarted.Dispose();
      if (_sceneListChanged != null) _sceneListChanged.Dispose();
      if (_sceneChanged != null) _sceneChanged.Dispose();
      if (_sceneBypassed != null) _sceneBypassed.Dispose();
      if (_fadePercentChanged != null) _fadePercentChanged.Dispose();

      NameChanged = null;
      IntensityChanged = null;
      FadeFactorChanged = null;
      SpeedFactorChanged = null;
      NumberChanged = null;
      CueCollectionChanged = null;
    }

    private readonly KernelEventWrapper<SceneListStoppedEventArgs> _sceneListStopped;
    /// <summary>
    /// The setter is empty on purpose. Callers can subscribe through the wrapper but cannot replace
    /// it.
    /// </summary>
    public EventWrapper<SceneListStoppedEventArgs> SceneListStopped { get { return _sceneListStopped; } set { } }

    private readonly KernelEventWrapper<EventArgs> _sceneListStarted;
    public EventWrapper<EventArgs> SceneListStarted { get { return _sceneListStarted; } set { } }

    private readonly KernelEventWrapper<SceneChangedEventArgs> _sceneChanged;
    public EventWrapper<SceneChangedEventArgs> SceneChanged { get { return _sceneChanged; } set { } }

    private readonly KernelEventWrapper<ScenelistChangedEventArgs> _sceneListChanged;
    public EventWrapper<ScenelistChangedEventArgs> SceneListChanged { get { return _sceneListChanged; } set { } }

    private readonly KernelEventWrapper<SceneBypassedEventArgs> _sceneBypassed;
    public EventWrapper<SceneBypassedEventArgs> SceneBypassed { get { return _sceneBypassed; } set { } }

    private readonly KernelEventWrapper<SceneFadeEventArgs> _fadePercentChanged;
    public EventWrapper<SceneFadeEventArgs> FadeChanged { get { return _fadePercentChanged; } set { } }

    protected override string GUIFacadeID
    {
      get { return ID; }
    }

    /// <summary>
    /// The ID is cached under "ID" after the first successful read. Later reads never touch the
    /// server while that entry exists.
    /// </summary>
    public String ID
    {
      get
      {
        string m = this["ID"] as string;
        if (m != null) return m;
        try
        {
          this["ID"] = m = Value.ID;
          return m;
        }
        catch (System.Exception e)
        {
          // If reload(e) succeeds, the getter calls itself again. Every reconnect-and-fail cycle
          // adds one stack frame, so the depth depends on how often reload keeps reporting
          // success.
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return ID;     // If reloading was successful, retry to get the property
        }
        finally
        {
          // This runs on every exit: cache hit, fresh read, rethrow and the successful retry. For
          // a retry it runs once per nesting level.
          reloadSuccess();
        }
      }
    }

    public string Name
    {
      get
      {
        string name = this["Name"] as string;
        if (name != null)
          return name;

        try
        {
          this["Name"] = name = Value.Name;
          return name;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return Name;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
      set
      {
        // The cache entry is removed before the server write. The next read then fetches the
        // server value instead of a stale one, even if the write throws.
        try
        {
          clearCache("Name");
          Value.Name = value;
        }
        catch (System.Exception e)
        {
          if (!reload(e))           // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            Name = value;           // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public UInt32 Number
    {
      get
      {
        // Value-type entries are tested with "is" rather than "as". A missing entry (null) or an
        // entry of another type falls through to the server read instead of failing the unbox.
        object number = this["Number"];
        if (number is UInt32)
          return (UInt32)number;

        try
        {
          this["Number"] = number = Value.Number;
          return (UInt32)number;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return Number;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public ESceneListState State
    {
      get
      {
        object state = this["State"];
        if (state is ESceneListState)
          return (ESceneListState)state;

        try
        {
          this["State"] = state = Value.State;
          return (ESceneListState)state;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return State;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public double Intensity
    {
      get
      {
        object intensity = this["Intensity"];
        if (intensity is double)
          return (double)intensity;

        try
        {
          this["Intensity"] = intensity = Value.Intensity;
          return (double)intensity;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return Intensity;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
      set
      {
        try
        {
          clearCache("Intensity");
          Value.Intensity = value;
        }
        catch (System.Exception e)
        {
          if (!reload(e))           // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            Intensity = value;           // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public double FadeFactor
    {
      get
      {
        object fader = this["FadeFactor"];
        if (fader is double)
          return (double)fader;

        try
        {
          this["FadeFactor"] = fader = Value.FadeFactor;
          return (double)fader;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return FadeFactor;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
      set
      {
        try
        {
          clearCache("FadeFactor");
          Value.FadeFactor = value;
        }
        catch (System.Exception e)
        {
          if (!reload(e))           // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            FadeFactor = value;           // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public double SpeedFactor
    {
      get
      {
        object fader = this["SpeedFactor"];
        if (fader is double)
          return (double)fader;

        try
        {
          this["SpeedFactor"] = fader = Value.SpeedFactor;
          return (double)fader;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return SpeedFactor;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
      set
      {
        try
        {
          clearCache("SpeedFactor");
          Value.SpeedFactor = value;
        }
        catch (System.Exception e)
        {
          if (!reload(e))           // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            SpeedFactor = value;           // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    /// <summary>
    /// This builds a fresh copied list on every call, unlike GUIScenes, which wraps the cached
    /// list.
    /// </summary>
    ReadOnlyCollection<IGUIScene> IGUISceneList.GUIScenes
    { get { return GUIScenes.Cast<IGUIScene>().ToList().AsReadOnly(); } }
    /// <summary>
    /// The returned read-only view wraps the cached list itself. Changes that
    /// OnCollectionPropertyChangedMessage makes to the list in place show up in views handed out
    /// earlier.
    /// </summary>
    public ReadOnlyCollection<ISceneFacade> GUIScenes
    {
      get
      {
        var cached = this[SCENES_CACHE] as System.Collections.Generic.List<ISceneFacade>;
        if (cached != null)
          return cached.AsReadOnly();
        try
        {
          // Each server scene gets a new SceneFacade. The list is stored in the cache only after
          // all scenes are wrapped, so a failure part-way leaves no partial cache.
          var list = new System.Collections.Generic.List<ISceneFacade>();
          foreach (var s in Value.GUIScenes)
            list.Add(new SceneFacade(s));
          this[SCENES_CACHE] = cached = list;
          return cached.AsReadOnly();
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return GUIScenes;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public int Index
    {
      get
      {
        object index = this["Index"];
        if (index is int)
          return (int)index;

        try
        {
          this["Index"] = index = Value.Index;
          return (int)index;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return Index;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public int NextIndex
    {
      get
      {
        object nextIndex = this["NextIndex"];
        if (nextIndex is int)
          return (int)nextIndex;

        try
        {
          this["NextIndex"] = nextIndex = Value.NextIndex;
          return (int)nextIndex;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return NextIndex;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    /// <summary>
    /// Returns null when no scene has this ID. The comparison is ordinal and case-sensitive, and it
    /// may load the scene cache from the server.
    /// </summary>
    public ISceneFacade GetSceneByID(String sceneId)
    {
      return GUIScenes.FirstOrDefault(c => c.ID.Equals(sceneId));
    }

    /// <summary>
    /// Each playback and edit command looks up a named "Kernel" command and sends this list's ID.
    /// Only NotConnectedException is swallowed. Any other failure reaches the caller.
    /// </summary>
    public void play()
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "playScenelist");
        pscmd.execute(ID);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }
    public void stop()
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "stopScenelist");
        pscmd.execute(ID);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }
    public void pause()
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "pauseScenelist");
        pscmd.execute(ID);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void go()
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "goScenelist");
        pscmd.execute(ID);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void goBack()
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "goBackScenelist");
        pscmd.execute(ID);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void goTo(int index)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "goToScenelist");
        // The index is passed to the server as given, with no range check on this side.
        pscmd.execute(ID, index);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void goNext(int index)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "goNextScenelist");
        pscmd.execute(ID, index);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void load(int index)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "loadScenelist");
        pscmd.execute(ID, index);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void addProgrammerScene(ProgrammerFilterPredicate predicate)
    {
      // Uses the current scene count as the insert index, so the scene goes after the last one.
      // With an empty list the index is 0.
      insertProgrammerSceneAt(GUIScenes.Count, predicate);
    }

    public void insertProgrammerSceneAt(int index, ProgrammerFilterPredicate predicate)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "insertProgrammerSceneAt");
        // Programmer-based commands send the programmer session's name first. The server takes the
        // scene content from that session, filtered by the predicate.
        pscmd.execute(ConnectionManager.getInstance().ProgrammerSession.Name, ID, index, predicate);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void replaceWithProgrammerSceneAt(int index, ProgrammerFilterPredicate predicate)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "replaceWithProgrammerSceneAt");
        pscmd.execute(ConnectionManager.getInstance().ProgrammerSession.Name, ID, index, predicate);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void addSumScene()
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "addSumScene");
        // Sum scenes send the GUI session's name instead of the programmer session's name.
        pscmd.execute(ConnectionManager.getInstance().GuiSession.Name, ID);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void addPSumScene()
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "addPSumScene");
        pscmd.execute(ConnectionManager.getInstance().GuiSession.Name, ID);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void mergeProgrammerSceneAt(int index, ProgrammerFilterPredicate predicate)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "mergeProgrammerSceneAt");
        pscmd.execute(ConnectionManager.getInstance().ProgrammerSession.Name, ID, index, predicate);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void appendProgrammerSceneAt(int index, ProgrammerFilterPredicate predicate)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "appendProgrammerSceneAt");
        pscmd.execute(ConnectionManager.getInstance().ProgrammerSession.Name, ID, index, predicate);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void subtractProgrammerSceneAt(int index, ProgrammerFilterPredicate predicate)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "subtractProgrammerSceneAt");
        pscmd.execute(ConnectionManager.getInstance().ProgrammerSession.Name, ID, index, predicate);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void insertPresetSceneAt(string presetId, int index)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "insertPresetSceneAt");
        // The server expects the order list ID, index, preset ID, which differs from this method's
        // parameter order.
        pscmd.execute(ID, index, presetId);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }
    public void insertScenelistSceneAt(string scenelistId, EScenelistAction action, int index)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "insertScenelistSceneAt");
        // The order is list ID, index, source list ID, action.
        pscmd.execute(ID, index, scenelistId, action);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }
    public void insertAudioSceneAt(string audioRescourceName, org.symefen.lumos.Kernel.Audio.EAudioAction action, int index)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "insertAudioSceneAt");
        // The order is list ID, index, audio resource name, action.
        pscmd.execute(ID, index, audioRescourceName, action);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void deleteScene(string sceneId)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "deleteSceneFromScenelist");
        pscmd.execute(ID, sceneId);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void moveScene(string sceneId, int destIndex)
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "moveSceneInScenelist");
        // The scene is identified by its ID, not its current index. The destination is an index.
        pscmd.execute(ID, sceneId, destIndex);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public void reassignSceneNumbers()
    {
      try
      {
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand pscmd = sf.getCommandInstance("Kernel", "reassignSceneNumbersScenelist");
        pscmd.execute(ID);
      }
      catch (Exceptions.NotConnectedException) { }//We dont process events if we're disconnected
    }

    public override System.Collections.Generic.List<FacadeParameter> FacadeParameters
    {
      get
      {
        System.Collections.Generic.List<FacadeParameter> result = base.FacadeParameters;
        // Adds the UI-only Autoscroll flag, a bool that defaults to false, to whatever the base
        // reports.
        result.Add(new FacadeParameter(PARA_AUTOSCROLL, null, null, typeof(bool)) { DefaultValue = false });
        return result;
      }
    }

    public override String ToString()
    {
      return "SceneListFacade: " + Name;
    }

    protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
    {
      // The base handler runs first. The property is then read through its getter, and the value
      // passed to UI handlers is whatever that getter returns, which may come from the server.
      base.OnPropertyChangedMessage(m);
      switch (m.Name)
      {
        // Only these four properties raise a typed change event here. Other property names get
        // only the base handling.
        case "Name":
          OnNameChanged(Name);
          break;
        case "Intensity":
          OnIntensityChanged(Intensity);
          break;
        case "SpeedFactor":
          OnSpeedFactorChanged(SpeedFactor);
          break;
        case "FadeFactor":
          OnFadeFactorChanged(FadeFactor);
          break;
      }
    }

    public event FacadeChangedEvent<string> NameChanged;
    protected virtual void OnNameChanged(string name)
    {
      if (NameChanged != null) NameChanged(this, name);
    }

    public event FacadeChangedEvent<string> NumberChanged;
    protected virtual void OnNumberChanged(string name)
    {
      if (NumberChanged != null) NumberChanged(this, name);
    }

    public event FacadeChangedEvent<double> IntensityChanged;
    protected virtual void OnIntensityChanged(double intensity)
    {
      if (IntensityChanged != null) IntensityChanged(this, intensity);
    }

    public event FacadeChangedEvent<double> FadeFactorChanged;
    protected virtual void OnFadeFactorChanged(double fadeFactor)
    {
      if (FadeFactorChanged != null) FadeFactorChanged(this, fadeFactor);
    }

    public event FacadeChangedEvent<double> SpeedFactorChanged;
    protected virtual void OnSpeedFactorChanged(double speedFactor)
    {
      if (SpeedFactorChanged != null) SpeedFactorChanged(this, speedFactor);
    }

    public event FacadeChangedEvent<String> CueCollectionChanged;

    protected override void OnCollectionPropertyChangedMessage(CollectionPropertyChangedMessage m)
    {
      // Scene collection changes update the cached scene list in place, so existing read-only
      // views stay valid.
      if (m.Name.Equals("Scenes"))
      {
        //Refresh GUIScenes cache list
        System.Collections.Generic.List<ISceneFacade> cache = this[SCENES_CACHE] as System.Collections.Generic.List<ISceneFacade>;//Must not be null check
        // New scenes are resolved from their IDs through a lookup command on the path FQN +
        // "/Scene/" + id and then wrapped in a SceneFacade.
        Lumos.GUI.Facade.GUISession.ISessionFacade sf = ConnectionManager.getInstance().GuiSession;
        ICommand com = sf.getLookupCommand(string.Empty);
        bool b = false;
        try
        {
          b = RefreshFacadeList<ISceneFacade>(cache, m, c => c.ID, c => new SceneFacade((IGUIScene)com.execute(FQN + "/Scene/" + c)));
        }
        catch (Exception ex)
        {
          log.Error("Error in processing CollectionPropertyChanged Message: {0}", ex, ex.Message);
          // If updating fails, the whole scene cache is dropped, so the next GUIScenes read
          // rebuilds it from the server instead of using a half-updated list.
          clearCache(SCENES_CACHE);
        }

        // Raised whether or not the refresh succeeded, so the UI always redraws after a scenes
        // message.
        if (CueCollectionChanged != null) CueCollectionChanged(this, String.Empty);
      }
      else
        base.OnCollectionPropertyChangedMessage(m);
    }

    public LumosLIB.Kernel.Scene.Fanning.NumericFannedValue GUIGoBackTime
    {
      get
      {
        object t = this["GUIGoBackTime"];
        if (t is LumosLIB.Kernel.Scene.Fanning.NumericFannedValue)
          return (LumosLIB.Kernel.Scene.Fanning.NumericFannedValue)t;

        try
        {
          this["GUIGoBackTime"] = t = Value.GUIGoBackTime;
          return (LumosLIB.Kernel.Scene.Fanning.NumericFannedValue)t;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return GUIGoBackTime;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public LumosLIB.Kernel.Scene.Fanning.NumericFannedValue GUIGoToTime
    {
      get
      {
        object t = this["GUIGoToTime"];
        if (t is LumosLIB.Kernel.Scene.Fanning.NumericFannedValue)
          return (LumosLIB.Kernel.Scene.Fanning.NumericFannedValue)t;

        try
        {
          this["GUIGoToTime"] = t = Value.GUIGoToTime;
          return (LumosLIB.Kernel.Scene.Fanning.NumericFannedValue)t;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return GUIGoToTime;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public LumosLIB.Kernel.Scene.Fanning.NumericFannedValue GUIReleaseTime
    {
      get
      {
        object t = this["GUIReleaseTime"];
        if (t is LumosLIB.Kernel.Scene.Fanning.NumericFannedValue)
          return (LumosLIB.Kernel.Scene.Fanning.NumericFannedValue)t;

        try
        {
          this["GUIReleaseTime"] = t = Value.GUIReleaseTime;
          return (LumosLIB.Kernel.Scene.Fanning.NumericFannedValue)t;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return GUIReleaseTime;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public ESceneListReleaseMode ReleaseMode
    {
      get
      {
        object p = this["ReleaseMode"];
        if (p is ESceneListReleaseMode)
          return (ESceneListReleaseMode)p;

        try
        {
          this["ReleaseMode"] = p = Value.ReleaseMode;
          return (ESceneListReleaseMode)p;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return ReleaseMode;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public ESceneListPlayMode PlayMode
    {
      get
      {
        object t = this["PlayMode"];
        if (t is ESceneListPlayMode)
          return (ESceneListPlayMode)t;

        try
        {
          this["PlayMode"] = t = Value.PlayMode;
          return (ESceneListPlayMode)t;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return PlayMode;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public sbyte Priority
    {
      get
      {
        object p = this["Priority"];
        if (p is sbyte)
          return (sbyte)p;

        try
        {
          this["Priority"] = p = Value.Priority;
          return (sbyte)p;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return Priority;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public ESceneListOptions Options
    {
      get
      {
        object t = this["Options"];
        if (t is ESceneListOptions)
          return (ESceneListOptions)t;

        try
        {
          this["Options"] = t = Value.Options;
          return (ESceneListOptions)t;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return Options;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public EGoNextBehavior GoNextBehavior
    {
      get
      {
        // This property's cache key is "GoNextBehaviour", spelled differently from the property
        // name. A cache clear or lookup elsewhere must use this exact key.
        object t = this["GoNextBehaviour"];
        if (t is EGoNextBehavior)
          return (EGoNextBehavior)t;

        try
        {
          this["GoNextBehaviour"] = t = Value.GoNextBehavior;
          return (EGoNextBehavior)t;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return GoNextBehavior;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    public ESceneListColumnsVisible ColumnsVisible
    {
      get
      {
        object sl = this["ColumnsVisible"];
        if (sl is ESceneListColumnsVisible)
          return (ESceneListColumnsVisible)sl;

        try
        {
          this["ColumnsVisible"] = sl = Value.ColumnsVisible;
          return (ESceneListColumnsVisible)sl;
        }
        catch (System.Exception e)
        {
          if (!reload(e))  // try to reconnect to kernel. If connection is established reload(e) returns true.
            throw;
          else
            return ColumnsVisible;     // If reloading was successful, retry to get the property
        }
        finally
        {
          reloadSuccess();
        }
      }
    }

    #region IConfigurable Members

    string LumosLIB.GUI.Facade.IConfigurable.ConfigName
    {
      get { return Name; }
    }

    System.Collections.Generic.IEnumerable<LumosLIB.Kernel.GenericParameter> LumosLIB.GUI.Facade.IConfigurable.ConfigParameters
    {
      get { return ConfigParameters; }
    }

    /// <summary>
    /// Parameters of the list's own parameter type go to the server-backed parameter store. All
    /// others, such as Autoscroll, go to the facade's own parameters.
    /// </summary>
    object LumosLIB.GUI.Facade.IConfigurable.getConfigParameter(LumosLIB.Kernel.GenericParameter para)
    {
      if (para is SceneListParameter)
        return getParameter((SceneListParameter)para);
      else
        return getFacadeParameter(para);
    }

    void LumosLIB.GUI.Facade.IConfigurable.setConfigParameter(LumosLIB.Kernel.GenericParameter para, object value)
    {
      if (para is SceneListParameter)
        setParameter((SceneListParameter)para, value);
      else
        setFacadeParameter(para, value);
    }

    bool LumosLIB.GUI.Facade.IConfigurable.testConfigParameter(LumosLIB.Kernel.GenericParameter para, object value)
    {
      if (para is SceneListParameter)
        return testParameter((SceneListParameter)para, value);
      else
        return testFacadeParameter(para, value);
    }

    #endregion


    /// <summary>
    /// A null argument sorts before this list. Otherwise the order follows Name, which may be
    /// fetched from the server.
    /// </summary>
    public int CompareTo(ISceneListFacade other)
    {
      if (other == null) return 1;
      return CompareTools.Compare(this, other, c => c.Name);
    }
  }
}
