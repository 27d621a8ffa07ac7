/*
 * Handler signature for events that carry an MWPropertyEventArgs payload.
 */
namespace RenviTix
{
    public delegate void MWPropertyEventHandler(object sender,MWPropertyEventArgs e);
}
