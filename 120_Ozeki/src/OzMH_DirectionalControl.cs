/*
 * Turns message text such as "-0.5,Y" into a direction. The leading number picks a side when it
 * lies beyond ±0.4, and the trailing X or Y picks the axis. The resulting name is parsed into
 * OzEnumDirection and passed to the handler under a lock on it.
 */
using System;
using System.Text.RegularExpressions;

namespace Ozeki;

public class OzMH_DirectionalControl
{
	public static OzProcResult In(IOzMH_DirectionalControl c, OzMessage msg)
	{
		if(handle_Direction(c, msg))
			return OzProcResult.MessageHandled;
		return OzProcResult.MessageNotHandled;
	}

	private static bool handle_Direction(IOzMH_DirectionalControl c, OzMessage msg)
	{
		lock(c)
		{
			if(!System.Enum.TryParse(convertMessageToDirection(msg.Text), out OzEnumDirection d))
				return false;
			c.Directional(d, msg);
			return true;
		}
	}

	private static string convertMessageToDirection(string txt)
	{
		if(!txt.EndsWith("Y") && !txt.EndsWith("X"))
			return null;
		var expression = new Regex(@"([-0-9.,][0-9.,]*),.*");
		var match = expression.Match(txt);
		if(!match.Success)
			return null;

		if(!Double.TryParse(match.Groups[1].ToString().Replace(',','.'), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var result))
			return null;
		// Example: "-0.5,Y" gives -0.5 < -0.4, so Up. "0.4,X" is not above 0.4, so None.
		if(result < -0.4)
		{
			if(txt.EndsWith("Y"))
				return "Up";
			return "Left";
		}else if(result > 0.4)
		{
			if(txt.EndsWith("Y"))
				return "Down";
			return "Right";
		}

		return "None";
	}
}
