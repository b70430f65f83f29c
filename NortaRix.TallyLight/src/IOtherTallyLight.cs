namespace NortaRix
{
    /// <summary>
    /// Marks a driver that needs no port name: it is listed and created through its
    /// OtherTallyLightAttribute.
    /// </summary>
    public interface IOtherTallyLight
    {
    }
}
