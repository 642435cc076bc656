/*
 * Declares two empty classes, ActivationCompleted and ActivationRequired, with no members.
 */
namespace IxleLia.UI.ViewModels
{
	public class ActivationCompleted
	{

	}
	public class ActivationRequired
	{

	}
}
