/*
 * Converts a social-network enum to and from the short codes the server uses, to display names,
 * and to the request field names for its tokens. It also maps the enum to the SDK singletons that
 * supply access tokens. GetFromServerId turns a server code into the enum and GetNetIdServer goes
 * the other way. For login, WhenAuthInfoReceived wraps the Facebook lookup (synchronous) and the
 * Google Play lookup (callback) in one promise. GetFirstToken then pulls the access token out, and
 * GetSocialNetId packs it into a SocNetId. Only Facebook and Google Play are handled by the token,
 * promise and SDK methods; every other network gets null, an empty string or a rejected promise.
 */
namespace ServerSide
{
    public static class SocialNetsExt
    {
        #region Read Server Response

        /// <summary>
        /// Comparisons are exact and case-sensitive, so null or any code not listed, such as "FB",
        /// returns Unknown. iCloud has no code here, so it is never returned.
        /// </summary>
        public static SocialNetsE GetFromServerId(string id)
        {
            if (id == "fb")
                return SocialNetsE.Facebook;
            if (id == "gc")
                return SocialNetsE.GameCenter;
            if (id == "tw")
                return SocialNetsE.Twitter;
            if (id == "ok")
                return SocialNetsE.Odnoklassniki;
            if (id == "mob")
                return SocialNetsE.MobileDevice;
            if (id == "mm")
                return SocialNetsE.MoiMir;
            if (id == "gp")
                return SocialNetsE.GooglePlay;

            return SocialNetsE.Unknown;
        }

        #endregion

        /// <summary>
        /// Unknown yields "Stub". MoiMir and any value not listed fall through to an empty string.
        /// </summary>
        public static string GetNetIdMR(this SocialNetsE network)
        {
            switch (network)
            {
                case SocialNetsE.Unknown:
                    return "Stub";
                case SocialNetsE.MobileDevice:
                    return "Mobile";
                case SocialNetsE.Facebook:
                    return "Facebook";
                case SocialNetsE.GameCenter:
                    return "GameCenter";
                case SocialNetsE.iCloud:
                    return "iCloud";
                case SocialNetsE.Twitter:
                    return "Twitter";
                case SocialNetsE.Odnoklassniki:
                    return "Odnoklassniki";
                case SocialNetsE.GooglePlay:
                    return "GooglePlay";
            }

            return string.Empty;
        }

        /// <summary>
        /// Reverses GetFromServerId for the seven networks it recognises: for each of them,
        /// GetFromServerId(x.GetNetIdServer()) returns x. Unknown, iCloud and any other value give
        /// an empty string, which GetFromServerId maps back to Unknown.
        /// </summary>
        public static string GetNetIdServer(this SocialNetsE network)
        {
            switch (network)
            {
                case SocialNetsE.Facebook:
                    return "fb";
                case SocialNetsE.GameCenter:
                    return "gc";
                case SocialNetsE.Twitter:
                    return "tw";
                case SocialNetsE.Odnoklassniki:
                    return "ok";
                case SocialNetsE.MobileDevice:
                    return "mob";
                case SocialNetsE.MoiMir:
                    return "mm";
                case SocialNetsE.GooglePlay:
                    return "gp";
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a single-token id through the SocNetId factories. Callers must handle null for
        /// every network except Facebook and Google Play. This includes MobileDevice and Twitter,
        /// which need two values and have their own factories.
        /// </summary>
        public static SocNetId GetSocialNetId(this SocialNetsE network, string token)
        {
            switch (network)
            {
                case SocialNetsE.Facebook:
                    return SocNetId.FacebookId(token);
                case SocialNetsE.GooglePlay:
                    return SocNetId.GooglePlayId(token);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Both supported networks read the same AccessToken field. authInfo is only dereferenced
        /// in those two cases, so a null authInfo throws for Facebook or Google Play and goes
        /// unnoticed for the rest.
        /// </summary>
        public static string GetFirstToken(this SocialNetsE network, SolteLor.MCSAuthInfo authInfo)
        {
            switch (network)
            {
                case SocialNetsE.Facebook:
                    return authInfo.AccessToken;
                case SocialNetsE.GooglePlay:
                    return authInfo.AccessToken;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The executor runs as soon as the promise is constructed. Facebook resolves or rejects at
        /// once from the SDK's current auth info, and any unsupported network rejects at once with
        /// a message naming it. Google Play settles later, when its async callback fires.
        /// </summary>
        public static RSG.Promise<SolteLor.MCSAuthInfo> WhenAuthInfoReceived(this SocialNetsE network)
        {
            return new RSG.Promise<SolteLor.MCSAuthInfo>(
                (resolve, reject) =>
                {
                    switch (network)
                    {
                        case SocialNetsE.Facebook:
                        {
                            var authInfo = SolteLor.MCSFacebook.Instance.GetAuthInfo();
                            if (authInfo != null)
                            {
                                resolve(authInfo);
                            }
                            else
                            {
                                reject(new System.Exception(Assets.Scripts.Common.Utils.F("{0} authInfo is null!", network)));
                            }
							break;
                        }
                        case SocialNetsE.GooglePlay:
                        {
                            // The promise stays pending until this callback is invoked; a null
                            // result rejects it instead of resolving with null.
                            SolteLor.MCSGoogleGames.Instance.GetAuthInfoAsync((ggAuthInfo) =>
                            {
                                if (ggAuthInfo != null)
                                {
                                    resolve(ggAuthInfo);
                                }
                                else
                                {
                                    reject(new System.Exception(Assets.Scripts.Common.Utils.F("{0} authInfo is null!", network)));
                                }
                            });
                            break;
                        }
                        default:
                            reject(new System.Exception(Assets.Scripts.Common.Utils.F("WhenAuthInfoReceived implementation for {0} not found", network)));
                            break;
                    }
                });
        }

        /// <summary>
        /// Returns the SDK singleton for Facebook or Google Play and null for every other network,
        /// the same two networks WhenAuthInfoReceived supports.
        /// </summary>
        public static SolteLor.SolteLor GetSolteLorInstance(this SocialNetsE socialNet)
        {
            SolteLor.SolteLor solteLor = null;
            switch (socialNet)
            {
                case SocialNetsE.Facebook:
                    solteLor = SolteLor.MCSFacebook.Instance;
                    break;
                case SocialNetsE.GooglePlay:
                    solteLor = SolteLor.MCSGoogleGames.Instance;
                    break;
            }
            return solteLor;
        }

        /// <summary>
        /// Gives the request field name for the first token of each network; null marks networks
        /// with no field, such as Unknown and iCloud. For the networks that have a SocNetId
        /// factory, these names match the Token1Name the factory sets.
        /// </summary>
        public static string GetServerFirstTokenId(this SocialNetsE network)
        {
            switch (network)
            {
                case SocialNetsE.MobileDevice:
                    return "device_id";
                case SocialNetsE.Facebook:
                    return "access_token";
                case SocialNetsE.GooglePlay:
                    return "access_token";
                case SocialNetsE.MoiMir:
                    return "access_token";
                case SocialNetsE.Odnoklassniki:
                    return "access_token";
                case SocialNetsE.Twitter:
                    return "oauth_token";
                case SocialNetsE.GameCenter:
                    return "id";
                default:
                    return null; // Not Supported
            }
        }

        /// <summary>
        /// Only Twitter has a second token here, and its name matches the Token2Name set by
        /// SocNetId.TwitterId.
        /// </summary>
        public static string GetServerSecondTokenId(this SocialNetsE network)
        {
            switch (network)
            {
                case SocialNetsE.Twitter:
                    return "oauth_secret";
                default:
                    return null; // Not Supported
            }
        }
    }

    /// <summary>
    /// Holds a network, its server code and up to two named tokens in readonly fields. The static
    /// factories fill in the code and token names, so callers supply only the token values.
    /// </summary>
    public class SocNetId
    {
        public readonly SocialNetsE SocialNet;
        public readonly string SocNet;

		public readonly string Token1Name;
		public readonly string Token1;

		/// <summary>
		/// Both second-token fields stay null for single-token networks, because the constructor
		/// defaults them.
		/// </summary>
		public readonly string Token2Name;
		public readonly string Token2;

		public SocNetId(SocialNetsE socialNet, string socNet,
			string token1Name, string token1,
			string token2Name = null, string token2 = null)
		{
			SocialNet = socialNet;
			SocNet = socNet;
			Token1Name = token1Name;
			Token1 = token1;
			Token2Name = token2Name;
			Token2 = token2;
		}

		/// <summary>
		/// Prints every field, token values included; fields that are null print as empty text.
		/// </summary>
		public override string ToString()
		{
			return "SocialNet=" + SocialNet + ", SocNet=" + SocNet + ", Token1Name=" + Token1Name
				   + ", Token1=" + Token1 + ", Token2Name=" + Token2Name + ", Token2 =" + Token2 + ", ";
		}

		/// <summary>
		/// Builds a two-token identity: a device id plus a unique user key, under server code
		/// "mob".
		/// </summary>
		public static SocNetId MobileId(string deviceId, string uniqueUserKey)
		{
			return new SocNetId(SocialNetsE.MobileDevice, "mob", "device_id", deviceId, "unique_user_key", uniqueUserKey);
		}

		public static SocNetId FacebookId(string accessToken)
		{
			return new SocNetId(SocialNetsE.Facebook, "fb", "access_token", accessToken);
		}

        public static SocNetId GooglePlayId(string accessToken)
        {
            return new SocNetId(SocialNetsE.GooglePlay, "gp", "access_token", accessToken);
        }

		public static SocNetId MyMirId(string accessToken)
		{
			return new SocNetId(SocialNetsE.MoiMir, "mm", "access_token", accessToken);
		}

		public static SocNetId OdnoklassnikiId(string accessToken)
		{
			return new SocNetId(SocialNetsE.Odnoklassniki, "od", "access_token", accessToken);
		}

		/// <summary>
		/// Twitter needs both the OAuth token and the secret; the field names match
		/// GetServerFirstTokenId and GetServerSecondTokenId.
		/// </summary>
		public static SocNetId TwitterId(string oauthToken, string oauthSecret)
		{
			return new SocNetId(SocialNetsE.Twitter, "tw", "oauth_token", oauthToken, "oauth_secret", oauthSecret);
		}
    }
}
