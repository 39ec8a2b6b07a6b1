/*
 * Numeric failure codes a client can receive. HTTP statuses keep their standard values, and the
 * game, client and server failures each use their own numeric band.
 */
namespace BelsaNex.ClientFramework.Net.Common
{
	public enum Error
	{
		/// <summary>
		/// None is zero, so a default-initialized Error means no failure.
		/// </summary>
		None = 0,

		#region Network Errors

		// Official HTTP Error Codes
		// http://www.w3.org/Protocols/HTTP/HTRESP.html
		HttpError_BadRequest = 400,
		HttpError_Unauthorized = 401,
		HttpError_Forbidden = 403,
		HttpError_PageNotFound = 404,
		HttpError_InternalServerError = 500,
		HttpError_ServiceUnavailable = 503,
		HttpError_GatewayTimeout = 504,

		/// <summary>
		/// Codes from 10001 upward lie above every HTTP status, so the two groups cannot collide.
		/// </summary>
		FatalSyncError = 10001,
		RetryRequest = 10002,
		InvalidRequest = 10003,
		SecurityLimit = 10005,
		ReLoginRequired = 10006,
		HwidKeyNotActive = 10007,

		// alliance errors
		AllianceTagTaken = 10008,
		AllianceNameTaken = 10009,
		AllianceAlreadyInvited = 10010,
		AllianceInviteExpired = 10011,
		AllianceClosed = 10012,
		PlayerNameTaken = 10013,
		AllianceFull = 10014,

		WaitingOnCron = 10015,
		ReceiptEmpty = 10016,

		ConnectCodeNotFound = 10017,
		SwearFilterFailure = 10018,
		RichTextDetected = 10019,
		CallHistoryLost = 10020,
		UniqueIdClaimed = 10021,
		SaleNotFound = 10022,
		SaleExpired = 10023,
		SalePurchased = 10024,

		RallyLimitReached = 10025,

		GooglePlayNotFound = 10026,
		InvalidEmailAddress = 10027,

		// Infantry Errors
		ControlFailure = 10028,

		TargetHasRally = 10029,

		LookupNotFound = 10030,

		FacebookSessionExpired = 10031,

		/// <summary>
		/// Values are explicit and not contiguous: 10032 to 10050 are skipped here, and 10004 is
		/// skipped earlier. Casting an unlisted integer to Error still succeeds but gives an
		/// unnamed value, not an exception.
		/// </summary>
		Sync = 10051,
		InvalidReceipt = 10052,
		PlayerChatMuted = 10095,
		PlayerMaintenance = 10096,
		PlayerError = 10097,
		Suspended = 10098,
		Maintenance = 10099,

		// March Errors

		// generic errors
		MarchComposition = 10101,
		BlockedTile = 10102,
		MarchDestination = 10103,
		TargetShielded = 10104,
		TargetAntiScout = 10105,
		TargetIsSelf = 10106,
		TargetNotSelf = 10107,
		TargetIsAlly = 10108,
		TargetNotAlly = 10109,
		TargetNoUnits = 10110,
		TargetNoCurrencies = 10111,
		TargetNoHeroes = 10112,
		LocationMismatch = 10113,

		// station errors
		OutpostCapacity = 10114,
		ItemMissing = 10115,
		AdjacentBlocked = 10116,
		StationOverflow = 10117,
		NoAssistUnits = 10118,
		StationLimit = 10119,

		NoPrisonStructure = 10120,
		TargetBroken = 10121,

		MarchInteracting = 10122,
		EnemyTerritory = 10123,
		NoSupply = 10124,

		LocationBlocked = 10125,
		CityBlocked = 10126,

		MarchBlocked = 10127,

		CarrierRequired = 10128,
		AllianceRequired = 10129,

		LocationSecured = 10130,

		NoRallyInProgress = 10131,
		RallyMinimum = 10132,
		RallyCapacity = 10133,

		UnitsAlreadySent = 10134,

		TargetNotHuntable = 10135,

		InsufficientEnergy = 10136,

		InsufficientChainAttacks = 10137,

		MonsterLevelTooHigh = 10138,

		CarrierDead = 10139,
		CarrierUnavailable = 10140,
		CarrierInsufficient = 10141,

		LocationLockedToAlliance = 10142,

		InsideNoMansZone = 10143,

		LocationRequiresAlliance = 10144,

		/// <summary>
		/// ShutdownInProgress stands apart at 10902, though it is still inside the network region.
		/// </summary>
		ShutdownInProgress = 10902,
		#endregion

        #region Client Errors

        /// <summary>
        /// Client-side codes start at 20001, and NetworkError at 80001 also belongs to this region.
        /// </summary>
        ClientVersionMismatch = 20001,
		ClientUnableToConnect = 20002,
		ClientSteamNotConnected = 20003,
		ClientConnectionTimeout = 20004,
		ClientUnableToLoadLanguage = 20005,
		NetworkError = 80001,

		#endregion
		#region Server Errors

		/// <summary>
		/// Server failure codes form the 90001 to 90005 band, separate from the network and client
		/// bands above.
		/// </summary>
		PhpFatalError = 90001,
		InternalServerError = 90002,
		NoRealmAvailable = 90003,
		PlayerStuckOnline = 90004,
		DatabaseError = 90005

		#endregion
	}
}
