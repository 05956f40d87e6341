namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// A parameter of the device, backed by a register value.
    /// </summary>
    public interface IParameter : INode
    {
    }
}
