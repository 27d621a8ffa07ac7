/*
 * Handler signature for events that carry an MWCancelEventArgs payload.
 */
namespace RenviTix
{
    public delegate void MWCancelEventHandler(object sender,MWCancelEventArgs e);
}
