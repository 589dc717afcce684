/*
 * Defines three login notification mail settings numbered 1 to 3, so the enum's default value 0
 * matches none of them.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;


namespace Models.User {
    /// <summary>
    /// ユーザーログイン通知メール送信状態
    /// </summary>
    public enum CustomerLoginMailSendState {
        [Display(Description = "送信OFF")]
        OFF = 1,

        [Display(Description = "送信申請者のみ")]
        REQUEST = 2,

        [Display(Description = "いつでも送信")]
        ALWAYS = 3
	}
}
