namespace RenraRa
{
    /// <summary>
    /// Marks the assembly that holds the embedded images, fonts and sounds.
    /// </summary>
    public class MisalioResourceAssemblyType
    {
    }
}
