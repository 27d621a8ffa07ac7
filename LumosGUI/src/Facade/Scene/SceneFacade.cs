/*
 * Gives the GUI a cached view of a scene, extending the entry-container facade with trigger,
 * enable, comment, number, type and index properties and a set of timing values. Configuration
 * properties follow the cache-then-fetch pattern: a typed cache hit is returned directly,
 * otherwise the wrapped scene is asked and the result stored. Failures go to reload, which either
 * rethrows or retries the same accessor. Timing and wait properties are never cached and always go
 * to the scene. Only the trigger setter clears its cache entry before writing; the other setters
 * in this class write to the scene alone.
 */
using System;
using System.Globalization;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Trigger;
using Lumos.GUI.Facade.Scene.Entry;
using LumosLIB.Kernel;

namespace Lumos.GUI.Facade.Scene
{
    public class
        SceneFacade : EntryContainerFacade<IGUIScene>, ISceneFacade
    {
        /// <summary>
        /// The scene is handed straight to the base facade as Value; unlike PresetFacade, no
        /// property is fetched at construction.
        /// </summary>
        public SceneFacade(IGUIScene scene) : base(scene)
        {
        }

        #region ISceneFacade Members

        public TriggerValue GUITriggerValue
        {
            get
            {
                var val = this["GUITriggerValue"];
                if (val is TriggerValue)
                    return (TriggerValue) val;
                try
                {
                    this["GUITriggerValue"] = val = Value.GUITriggerValue;
                    return (TriggerValue) val;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return GUITriggerValue;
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
                    // Clearing first means the next get fetches the value the scene now holds
                    // instead of the previously cached one; the entry is cleared even when the
                    // write below fails.
                    clearCache("GUITriggerValue");
                    Value.GUITriggerValue = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    // The retry clears the cache entry again before repeating the write.
                    GUITriggerValue = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public Boolean GUISceneEnabled
        {
            get
            {
                // The type test doubles as the miss check: a missing entry, or one of another
                // type, is not a Boolean and falls through to a fetch, while a cached false is
                // still a hit.
                var val = this["GUISceneEnabled"];
                if (val is Boolean)
                    return (Boolean) val;
                try
                {
                    this["GUISceneEnabled"] = val = Value.GUISceneEnabled;
                    return (Boolean) val;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return GUISceneEnabled;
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
                    // Writes only to the scene and leaves any cached GUISceneEnabled entry as it
                    // is; the same applies to the setters below.
                    Value.GUISceneEnabled = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    GUISceneEnabled = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public Boolean GUIAutoprepareEnabled
        {
            get
            {
                var val = this["GUIAutoprepareEnabled"];
                if (val is Boolean)
                    return (Boolean) val;
                try
                {
                    this["GUIAutoprepareEnabled"] = val = Value.GUIAutoprepareEnabled;
                    return (Boolean) val;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return GUIAutoprepareEnabled;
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
                    Value.GUIAutoprepareEnabled = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    GUIAutoprepareEnabled = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public String GUIComment
        {
            get
            {
                // An empty comment string is non-null and is cached like any other value; only
                // null is fetched again on each read.
                var val = this["GUIComment"] as String;
                if (val != null)
                    //cache of the last get value
                    return val;
                try
                {
                    this["GUIComment"] = val = Value.GUIComment;
                    return val;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return GUIComment;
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
                    Value.GUIComment = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    GUIComment = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public SceneNumber GUINumber
        {
            get
            {
                // SceneNumber is tested with as, so a null number from the scene is never cached
                // and is requested again on each read.
                var val = this["GUINumber"] as SceneNumber;
                if (val != null)
                    return val;
                try
                {
                    this["GUINumber"] = val = Value.GUINumber;
                    return val;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return GUINumber;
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
                    Value.GUINumber = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    GUINumber = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public Boolean TakeFades
        {
            get
            {
                var val = this["TakeFades"];
                if (val is Boolean)
                    return (Boolean) val;
                try
                {
                    this["TakeFades"] = val = Value.TakeFades;
                    return (Boolean) val;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return TakeFades;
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
                    Value.TakeFades = value;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    TakeFades = value;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public int SceneIndex
        {
            get
            {
                var val = this["SceneIndex"];
                // int entries use the same type test, so an index of 0 is cached and returned like
                // any other value.
                if (val is int)
                    return (int) val;
                try
                {
                    // Index is read-only through this facade; there is no setter to refresh or
                    // clear it.
                    this["SceneIndex"] = val = Value.SceneIndex;
                    return (int) val;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return SceneIndex;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public ESceneType Type
        {
            get
            {
                var val = this["Type"];
                if (val is ESceneType)
                    return (ESceneType) val;
                try
                {
                    this["Type"] = val = Value.Type;
                    return (ESceneType) val;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return Type;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public long SceneDurationLeft
        {
            get
            {
                // There is no cache lookup, so every read asks the scene and successive reads can
                // differ.
                try
                {
                    return Value.SceneDurationLeft;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return SceneDurationLeft;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public long SceneFadeTimeLeft
        {
            get
            {
                try
                {
                    return Value.SceneFadeTimeLeft;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return SceneFadeTimeLeft;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public long SceneDelayTimeLeft
        {
            get
            {
                try
                {
                    return Value.SceneDelayTimeLeft;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return SceneDelayTimeLeft;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public long AbsoluteStartTime
        {
            get
            {
                try
                {
                    return Value.AbsoluteStartTime;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return AbsoluteStartTime;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public long AbsoluteFadeTime
        {
            get
            {
                try
                {
                    return Value.AbsoluteFadeTime;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return AbsoluteFadeTime;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public long AbsoluteDelayTime
        {
            get
            {
                try
                {
                    return Value.AbsoluteDelayTime;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return AbsoluteDelayTime;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public double FadePercent
        {
            get
            {
                try
                {
                    // FadePercent is also read live, with the same reload-and-retry handling as
                    // the cached properties.
                    return Value.FadePercent;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return FadePercent;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public long MsToWait
        {
            get
            {
                try
                {
                    return Value.MsToWait;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return MsToWait;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public string WaitText
        {
            get
            {
                try
                {
                    // A null wait text is returned as is, and nothing is cached for it.
                    return Value.WaitText;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return WaitText;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public ESceneWaitField LastWaitField
        {
            get
            {
                try
                {
                    return Value.LastWaitField;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return LastWaitField;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public int CompareTo(ISceneFacade other)
        {
            // Uses the same ordering as presets: a null other sorts before this instance, and
            // non-null scenes are ordered by Name.
            if (other == null)
                return 1;
            return CompareTools.Compare(this, other, (c) => c.Name);
        }

        #endregion
        
        public override string ToString()
        {
            // Each of the six values is a separate live call to the scene. The invariant culture
            // keeps FadePercent formatted with a dot, so 0.5 stays "0.5" under a culture that uses
            // a decimal comma.
            return string.Format(CultureInfo.InvariantCulture,"DurationLeft: {0} | FadeTimeLeft: {1} | DelayLeft: {2} | FadePercent: {3} | MsToWait: {4} | WaitText: {5}",SceneDurationLeft,SceneFadeTimeLeft,SceneDelayTimeLeft,FadePercent,MsToWait,WaitText);
        }
    }
}
