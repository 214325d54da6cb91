// Stand-in for IXSALIA.Industrial.Timemaster.Hardware, the terminal's device library:
// only the barcode type that the state machine names.
namespace IXSALIA.Industrial.Timemaster.Hardware
{
	public enum BarcodeType
	{
		NONE
	}
}
