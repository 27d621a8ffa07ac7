/*
 * Handler signature for events that carry an MWRubberbandClearEventArgs payload.
 */
namespace RenviTix
{
    public delegate void MWRubberbandClearEventHandler(object sender,
          MWRubberbandClearEventArgs e);
}
