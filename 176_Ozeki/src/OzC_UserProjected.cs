using System;

namespace Ozeki
{
    /// <summary>
    /// <para>Represents the projected user, which is like a user type for project SMS. The projected user can view all the incoming and outgoing SMS messages of other users.</para>
    /// </summary>
	[OzA_NiceTypeName("Projected user", ShortName = "Projected")]
	[OzA_Icon("projected_user.svg", Mini16x16 = "projected_user.svg")]
	[System.Runtime.Serialization.DataContract(Name = "OzC_UserProjected", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please configure the projected user to view incoming and outgoing SMS messages.", GroupBoxWidth="500px")]
    [OzA_Description(Description = "The projected user can view all the incoming and outgoing SMS messages of other users with the projected screen feature of Ozeki SMS Gateway. The projected user can log in with a username and password.", DescriptionTitle = "General", Order = 1)]
	public class OzC_UserProjected : OzC
	{
		public const String Projected_icon = "projected_user.svg";

        /// <summary>
        /// If Config is not an OzConfigOfUserProjected, this returns null.
        /// </summary>
        private OzConfigOfUserProjected ConfigOfDB { get { return Config as OzConfigOfUserProjected; } }

		/// <summary>
		/// Each new projected user starts with an empty username and password.
		/// </summary>
		protected override void CreateDefaultConfig()
		{
            Config= new OzConfigOfUserProjected();
		}
	}

}
