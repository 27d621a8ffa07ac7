namespace org.symefen.lumos.Kernel.SceneList
{
    /// <summary>How a scene list group picks its members by itself.</summary>
    public enum ESceneListIntelligent
    {
        Off,
        Text,
        NumMinMax,
        Propertys
    }
}
