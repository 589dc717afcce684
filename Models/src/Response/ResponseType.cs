using System.ComponentModel.DataAnnotations;

namespace Models.Response
{
	/// <summary>
	/// Members have implicit values from 0 in declaration order, so inserting or reordering changes
	/// the numbers of later members. OK and Created carry no Display description, unlike the error
	/// kinds.
	/// </summary>
	public enum ResponseType
	{
		/// <summary>
		/// 成功：200
		/// </summary>
		OK,

		/// <summary>
		/// 作成成功：201
		/// </summary>
		Created,

		/// <summary>
		/// リクエストエラー：400
		/// </summary>
		[Display(Description = "リクエストエラー")]
		BadRequest,

		/// <summary>
		/// 認証エラー：401
		/// </summary>
		[Display(Description = "認証エラー")]
		Unauthorized,

		/// <summary>
		/// リソース無し：404
		/// </summary>
		[Display(Description = "リソース無し")]
		NotFound,

		/// <summary>
		/// リソース競合
		/// </summary>
		[Display(Description = "リソース競合")]
		Conflict,

		/// <summary>
		/// Forbidden 権限無し
		/// </summary>
		[Display(Description = "権限無し")]
		Forbidden,

		/// <summary>
		/// サーバーエラー：500
		/// </summary>
		[Display(Description = "サーバーエラー")]
		ServerError,
		InternalServerError,
		Ok,
		success,
		Success,
		error,
		Error,
		databaseError,
		Warning,
		ServerSQLError,
		NoContent,
		loginError,
		licenseLimit,
		Exception,
		notAuthorized,
		parmeterError,
		info,
		misc,
		viewError,
		runtimeError,
		ConnectionString,
		ModelStateError,
		notEnoughData,
		insertedId,
		notFound,
		ValidationError,
		NoManagerConnection,
	}
}
