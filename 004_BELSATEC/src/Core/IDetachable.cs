/*
 * Contract for any type exposing an argument-less Detach operation.
 */
namespace BELSATEC.Core
{
	public interface IDetachable
	{
		void Detach();
	}
}
