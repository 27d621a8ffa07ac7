/*
 * Handler signature for events that carry an MWRubberbandPaintEventArgs payload.
 */
namespace RenviTix
{
    public delegate void MWRubberbandPaintEventHandler(object sender,
          MWRubberbandPaintEventArgs e);
}
