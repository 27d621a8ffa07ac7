/*
 * Returns a type's FriendlyNameAttribute name, falling back to the plain type name.
 */
using LumosLIB.Tools;
using System;

namespace Lumos.GUI.MIDI
{
  public static class MidiTools
  {
    public static string GetFriendlyName(Type t)
    {
      var fna = ReflectionTools.getAttribute<FriendlyNameAttribute>(t);
      if (fna != null) return fna.Name; else return t.Name;
    }
  }
}
