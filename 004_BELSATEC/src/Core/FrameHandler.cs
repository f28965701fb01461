/*
 * Contract for objects that can be attached to a Frame and detached.
 */
namespace BELSATEC.Core
{
	public interface FrameHandler
	{
		void Attach(Frame frame);
		void Detach();
	}
}
