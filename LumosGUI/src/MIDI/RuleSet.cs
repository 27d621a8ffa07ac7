using System;
using System.Collections.Generic;
using System.Linq;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.MIDI
{
  /// <summary>
  /// The rules of one MIDI controller (named, with the input port it listens to). Kept in the
  /// project's MidiSettings.xml: each rule by its type and its own values.
  /// </summary>
  public class RuleSet
  {
    private static readonly ILumosLog log = LumosLogger.getInstance(typeof(RuleSet));

    private string name;

    public RuleSet(string name)
    {
      GUID = Guid.NewGuid().ToString();
      this.name = name;
      Rules = new List<DeviceRule>();
    }

    public string GUID { get; private set; }

    public string Name
    {
      get { return name; }
      set
      {
        if (name == value) return;
        name = value;
        NameChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public event EventHandler NameChanged;

    /// <summary>The input port the controller is on; null for none.</summary>
    public DeviceId Device { get; set; }

    public List<DeviceRule> Rules { get; private set; }

    /// <summary>The rule set stored in <paramref name="item"/>; null if it can't be read.</summary>
    public static RuleSet Load(ManagedTreeItem item)
    {
      try
      {
        var rs = new RuleSet(item.getValueOrDefault("Name", string.Empty));
        rs.GUID = item.getValueOrDefault("GUID", rs.GUID);
        rs.Device = DeviceId.Parse(item.getValueOrDefault<string>("Device", null));
        foreach (ManagedTreeItem r in item.GetChildren("Rule"))
        {
          string typeName = r.getValueOrDefault<string>("Type", null);
          Type t = MIDIManager.getInstance().DeviceRuleTypes.FirstOrDefault(c => c.FullName == typeName);
          if (t == null)
          {
            log.Warn("MIDI rule type {0} is not known, the rule is left out", typeName);
            continue;
          }
          var rule = (DeviceRule)Activator.CreateInstance(t);
          rule.Init(r);
          rs.Rules.Add(rule);
        }
        return rs;
      }
      catch (Exception ex)
      {
        log.Error("Unable to load a MIDI rule set: {0}", ex, ex.Message);
        return null;
      }
    }

    public void Save(ManagedTreeItem item)
    {
      item.setValue("GUID", GUID);
      item.setValue("Name", Name);
      if (Device != null)
        item.setValue("Device", Device.ToString());
      foreach (DeviceRule rule in Rules)
      {
        var r = new ManagedTreeItem("Rule");
        r.setValue("Type", rule.GetType().FullName);
        rule.Save(r);
        item.AddChild(r);
      }
    }

    public override string ToString()
    {
      return Name;
    }
  }
}
