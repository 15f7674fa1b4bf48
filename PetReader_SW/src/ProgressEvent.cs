/*
 * Declares handler signatures for progress, status and result events with their argument types.
 */
namespace PetReader_SW
{
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
    public delegate void ResultEventHandler(object sender, ResultEventArgs e);
}
