using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lumos.GUI.MIDI
{
  /// <summary>The MIDI rule sets of the open project.</summary>
  public class MidiInformation : IDisposable
  {
    private readonly ObservableCollection<RuleSet> ruleSets = new ObservableCollection<RuleSet>();

    public IList<RuleSet> RuleSets => ruleSets;

    /// <summary>Raised when a rule set is added or removed.</summary>
    public event EventHandler RuleSetsChanged;

    public MidiInformation()
    {
      ruleSets.CollectionChanged += (s, e) => RuleSetsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
      ruleSets.Clear();
    }
  }
}
