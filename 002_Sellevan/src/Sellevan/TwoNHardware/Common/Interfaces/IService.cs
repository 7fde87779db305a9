namespace Sellevan.TwoNHardware.Common.Interfaces
{
    /// <summary>
    /// Root interface of all services
    /// </summary>
    public interface IService
    {
        IHttpClient HttpClient { get; set; }
    }
}
