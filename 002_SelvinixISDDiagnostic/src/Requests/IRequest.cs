namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Marker for every request to the controller, read or write.
    /// </summary>
    public interface IRequest
    {
    }
}
