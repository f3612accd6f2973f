/*
 * Names two progress kinds: counting files or counting bytes.
 */
namespace Support
{
	public enum ProgressType {
		FILE,
		BYTES,
	}
}
