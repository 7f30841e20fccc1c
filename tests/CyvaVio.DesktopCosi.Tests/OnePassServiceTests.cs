using System;
using CyvaVio.DesktopCosi;
using CyvaVio.DesktopCosi.Exceptions;
using CyvaVio.DesktopCosi.Helpers;
using CyvaVio.DesktopCosi.Services;
using Xunit;

namespace CyvaVio.DesktopCosi.Tests
{
    public class OnePassServiceTests
    {
        private class ReplyingHelper : IWebRequestHelper
        {
            public object Reply;
            public Uri LastUri;

            public TResponse SendRequestWithBody<TRequest, TResponse>(Uri uri, TRequest request, string method)
                where TResponse : class
            {
                LastUri = uri;
                return (TResponse)Reply;
            }
        }

        [Fact]
        public void AuthenticateAccessToken_SeparatesAnInvalidTokenFromOtherErrors()
        {
            var helper = new ReplyingHelper();
            var service = new OnePassService(OnePassEnvironment.QA, helper);

            helper.Reply = new AuthenticateResponse { ServiceStatus = new ServiceStatus { StatusCode = 9, StatusDescription = "expired" } };
            Assert.Throws<OnePassInvalidAccessTokenException>(() => service.AuthenticateAccessToken("key", "secret", "token", "P", "K"));
            Assert.EndsWith("/onepass/v3/authenticate/accesstoken", helper.LastUri.AbsoluteUri);

            helper.Reply = new AuthenticateResponse { ServiceStatus = new ServiceStatus { StatusCode = 5, StatusDescription = "down" } };
            var error = Assert.Throws<OnePassException>(() => service.AuthenticateAccessToken("key", "secret", "token", "P", "K"));
            Assert.IsNotType<OnePassInvalidAccessTokenException>(error);
            Assert.Equal("Error 5: down", error.Message);
        }

        [Fact]
        public void CreateTransferToken_ReturnsTheTokenOnSuccess()
        {
            var helper = new ReplyingHelper { Reply = new CreateTransferTokenResponse { ServiceStatus = new ServiceStatus(), Token = "T1" } };
            var service = new OnePassService(OnePassEnvironment.PROD, helper);

            Assert.Equal("T1", service.CreateTransferToken("key", "secret", "access", "P", "K"));
        }
    }
}
