/*
 * Handler signature for events that carry an MWHatchStyleEventArgs payload.
 */
namespace RenviTix
{
    public delegate void MWHatchStyleEventHandler(object sender,MWHatchStyleEventArgs e);
}
