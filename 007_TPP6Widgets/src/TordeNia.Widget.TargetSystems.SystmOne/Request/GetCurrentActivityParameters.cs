namespace TordeNia.Widget.TargetSystems.SystmOne.Request
{
	/// <summary>
	/// Models the parameter block for the GetCurrentActivity function, which has no parameters
	/// </summary>
	public class GetCurrentActivityParameters : FunctionParameters
	{
	}
}
