namespace CoverArt.Entities
{
    /// <summary>
    /// What a multi-image set draws of each child: its enhanced poster, the default, or its disc art.
    /// </summary>
    public enum ChildImageType
    {
        EnhancedPrimary,
        Disc
    }
}
