// Stand-in for EasyTouch Controls' ETCInput (on-screen joystick): the joystick's axes come from the engine's Input axes (arrow keys).
using System.Collections.Generic;
using UnityEngine;

public static class ETCInput
{
	// The joystick control carries the Horizontal and Vertical axes; a deactivated control gives 0.
	private static readonly Dictionary<string, string> sAxisControl = new Dictionary<string, string> {
		{ "Horizontal", "Joystick" }, { "Vertical", "Joystick" } };
	private static readonly Dictionary<string, bool> sActivated = new Dictionary<string, bool>();

	public static void SetControlActivated(string controlName, bool activated)
	{
		sActivated[controlName] = activated;
	}

	public static float GetAxis(string axisName)
	{
		string control;
		bool activated;
		if (sAxisControl.TryGetValue(axisName, out control) && sActivated.TryGetValue(control, out activated) && !activated)
			return 0f;
		return Input.GetAxis(axisName);
	}
}
