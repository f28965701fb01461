/*
 * Declares two plain enumerations whose members carry no explicit values.
 */
namespace BELSATEC.ViewModels
{
    public enum CharacterShift
    {
        None,
        Down,
        Up
    }

	public enum AutoSelectionStart
	{
		StartAtCurrent,
		StartAtFirst
	}

}
