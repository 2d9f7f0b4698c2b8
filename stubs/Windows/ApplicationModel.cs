// Stand-in for the Windows runtime's packaged-app API: the package identity and the app-service
// connection. There is no packaged app on this machine, so opening the connection reports the
// service as unavailable and no request ever comes in.
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel
{
    public sealed class PackageId
    {
        public string FamilyName { get; internal set; }
    }

    public sealed class Package
    {
        public static Package Current { get; } = new Package { Id = new PackageId { FamilyName = "ElvoVex" } };

        public PackageId Id { get; private set; }
    }
}

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success,
        AppServiceUnavailable,
    }

    public enum AppServiceResponseStatus
    {
        Success,
        Failure,
    }

    public sealed class AppServiceResponse
    {
        public AppServiceResponseStatus Status { get; internal set; }
    }

    public sealed class AppServiceDeferral
    {
        public void Complete()
        {
        }
    }

    public sealed class AppServiceRequest
    {
        public ValueSet Message { get; internal set; }

        public Task<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
        {
            return Task.FromResult(AppServiceResponseStatus.Failure);
        }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        public AppServiceRequest Request { get; internal set; }

        public AppServiceDeferral GetDeferral()
        {
            return new AppServiceDeferral();
        }
    }

    public sealed class AppServiceClosedEventArgs
    {
    }

    public sealed class AppServiceConnection
    {
        public string AppServiceName { get; set; }

        public string PackageFamilyName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        public Task<AppServiceConnectionStatus> OpenAsync()
        {
            return Task.FromResult(AppServiceConnectionStatus.AppServiceUnavailable);
        }

        public Task<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            return Task.FromResult(new AppServiceResponse { Status = AppServiceResponseStatus.Failure });
        }
    }
}
