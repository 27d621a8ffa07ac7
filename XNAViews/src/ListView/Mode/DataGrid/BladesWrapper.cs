/*
 * Wraps a data-grid cell value in a CellValueWrapper subtype that adds nothing of its own, passing
 * the value and both delegates straight to the base constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using LumosLIB.Tools;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
  public class BladesWrapper : CellValueWrapper
    {
         public BladesWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate) {
        }
    }
}
