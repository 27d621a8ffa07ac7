using System;
using LumosLIB.Tools;

namespace LumosLIB.GUI.Windows.ProjectExplorer
{
    /// <summary>An ID together with the ID it was created from (e.g. a node ID and the ID of its item).</summary>
    [Serializable]
    public class CidIdPair<TCid, TId> : Pair<TCid, TId>
    {
        public CidIdPair(TCid cid, TId id) : base(cid, id) { }

        public TCid CID { get { return Left; } }
        public TId ID { get { return Right; } }
    }
}
