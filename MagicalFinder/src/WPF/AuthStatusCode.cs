using MagicalFinder.Shared;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// 認証ステータスコード
    /// The device's authentication status codes that ConvertAuthStatusString turns into messages.
    /// </summary>
    internal enum AuthStatusCode : byte
    {
        PW_WRONG = APFValue.APF_ERR_PASSWORD_WRONG,
        TIMEOUT = APFValue.APF_ERR_TIMEOUT,
        LOGIN = APFValue.APF_ERR_LOCKED,
    }
}
