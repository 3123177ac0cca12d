/*
 * Named sub-status codes kept as string constants, each equal to its own name. A code therefore
 * reads the same in source and in any text it is written to.
 */
namespace Resto.Front.Api.qualaTec.logic
{
	/// <summary>
	/// Holds only const fields, which are compiled into each caller as literals, so a changed value
	/// reaches only code compiled after the change.
	/// </summary>
	internal class SubStatuses
	{
		public const string TABLE_NOT_FOUND = "TABLE_NOT_FOUND";
		public const string WRONG_BILL_ID = "WRONG_BILL_ID";
		public const string NULL_REQUEST_SUM = "NULL_REQUEST_SUM";

		public const string WRONG_REQUEST_SUM = "WRONG_REQUEST_SUM";

		public const string ALREADY_PAID = "ALREADY_PAID";

		public const string PAY_IN_PROGRESS = "PAY_IN_PROGRESS";

		public const string PAY_ERROR = "PAY_ERROR";

		public const string UNFINISHED_PAY_ERROR = "UNFINISHED_PAY_ERROR";
		public const string PAY_ERROR_ORDER_DELETED = "PAY_ERROR_ORDER_DELETED";

		public const string FAIL_PAYMENTS_COUNT = "FAIL_PAYMENTS_COUNT";
		
		public const string ORDER_NOT_FOUND = "ORDER_NOT_FOUND";
		public const string NOT_FOUND_MONO_PAYMENT_TYPE = "NOT_FOUND_MONO_PAYMENT_TYPE";

		public const string ALIEN_PAY = "ALIEN_PAY";

		public const string BLOCK_SPLIT_DELIVERY_ORDER = "BLOCK_SPLIT_DELIVERY_ORDER";
		
		public const string NOT_FOUND_DELIVERY_PAYMENT_TYPE = "NOT_FOUND_DELIVERY_PAYMENT_TYPE";

		public const string NEED_SPLIT_DELIVERY_ORDER = "NEED_SPLIT_DELIVERY_ORDER";
	}
}
