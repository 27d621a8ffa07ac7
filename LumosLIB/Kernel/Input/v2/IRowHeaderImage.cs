using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input.v2
{
    /// <summary>A grid row that shows an image in its row header.</summary>
    public interface IRowHeaderImage
    {
        System.Drawing.Image Image { get; }
    }
}
