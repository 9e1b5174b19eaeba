namespace Velsavel.Windows.Aquaflex
{
    /// <summary>
    /// This event occurs when the AquaflexDatabase FilePath has changed.
    /// </summary>
    /// <param name="newPath">
    /// The new Path associated with the file.
    /// </param>
    /// <param name="oldPath">
    /// The previous path.
    /// </param>
    public delegate void AquaflexDatabaseFilePathChanged( string newPath , string oldPath );
}
