namespace ftn95lib
{
	// How DBK record 73 reaches a field of an object on the stack.
	// GUESS: the record's byte holds these values in this order.
	public enum MsilFieldAccess
	{
		LDFLD,
		STFLD,
		LDFLDA,
	}
}
