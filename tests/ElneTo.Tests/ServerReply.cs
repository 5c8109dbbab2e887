using System;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace ElneTo.Tests
{
    /// <summary>
    /// Answers LandeTor's requests in-process with Reply(requestBody), through the IMisc HttpClient
    /// the app asks DependencyService for. DependencyService needs Device.PlatformServices only for
    /// its assembly list, so that is all the platform given here does.
    /// </summary>
    static class ServerReply
    {
        public static Func<string, string> Reply;

        static ServerReply()
        {
            Device.PlatformServices = DispatchProxy.Create<IPlatformServices, NoPlatform>();
            DependencyService.RegisterSingleton<IMisc>(new Misc());
            Authentication.CreateInstanceForTests("token");
        }

        public static void Set(Func<string, string> reply) => Reply = reply;

        public class NoPlatform : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == "GetAssemblies" ? new Assembly[0] : throw new NotSupportedException(method.Name);
        }

        class Misc : IMisc
        {
            public HttpClient HttpClient() => new HttpClient(new Handler());
            public void Sleep(int milliseconds) { }
            public bool IsOnline() => true;
        }

        class Handler : HttpMessageHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token) =>
                new HttpResponseMessage { Content = new StringContent(Reply(await request.Content.ReadAsStringAsync())) };
        }
    }

    [CollectionDefinition("server reply", DisableParallelization = true)]
    public class ServerReplyCollection { }
}
