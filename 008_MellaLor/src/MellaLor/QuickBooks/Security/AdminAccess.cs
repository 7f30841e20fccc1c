/*
 * Reads two admin flags from a JSON object: IsAdminSession from a top-level boolean, and
 * AdminAccessAllowed from a boolean inside a nested permissions object.
 */
using System;
using System.Security.Cryptography;
using MellaLor.Utilities;
using MellaLor.Utilities.Configuration;

namespace MellaLor.QuickBooks.Security
{
	internal class AdminAccess
	{
        internal bool AdminAccessAllowed
        {
            get;
            set;
        }
        internal bool IsAdminSession
        {
            get;
            set;
        }
        static string _featureAcessProp = "FeatureAccessPermissions";
        static string _allowed = "AdminAccessAllowed";
        static string _isAdminSession = "IsAdminSession";
        internal AdminAccess( Newtonsoft.Json.Linq.JObject content )
        {
            // Any parse failure is swallowed. Flags not yet assigned keep their default false, so
            // a failure on the second line leaves IsAdminSession as already read.
            try
            {
                this.IsAdminSession = content[_isAdminSession] != null ? Convert.ToBoolean( content[_isAdminSession] ) : false;
                this.AdminAccessAllowed = content[_featureAcessProp] != null && content[_featureAcessProp].Value<bool>( _allowed );
            }
            catch { }
        }
	}
	
}
