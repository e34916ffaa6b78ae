/*
 * Persisted settings for a ring group: ring time, strategy, busy-member flag, group type and
 * members. Of the two member properties, only MemberIDs carries DataMember. Members is the
 * form-facing view, rebuilt lazily by looking each ID up in OzConnectionManager, and setting
 * Members rewrites MemberIDs, which keeps the two in step.
 */
using Ozeki;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
	[OzA_FormHeader(DescriptionLabel = "Ring group is a group of extensions which can be called at once with different calling strategies by calling a single number.")]
	[DataContract(Name = "OzConf_C_PbxExtension_RingGroup", Namespace = "Ozeki.PBX")]
	public class OzConf_C_PbxExtension_RingGroup : OzConf_C_PbxExtension
	{
		private const string TabPageGeneral = "General";
		private const string GroupboxRingGroupSettings = "Ring group settings";
		private const string GroupboxRingGroupType = "Ring group type";
		private const string GroupboxMembers = "Members";

		private OzRingGroupMemberList _members;

		[DataMember]
		[OzA_Form("RingTimeInSeconds", TabPage = TabPageGeneral, GroupBox = GroupboxRingGroupSettings, LabelPosition = OzA.LabelPosition.Before, Label = "Ring time", After = "seconds", Order = 10)]
		public int RingTimeInSeconds { get; set; }

		[DataMember]
		[OzA_Form("RingingStrategy", TabPage = TabPageGeneral, GroupBox = GroupboxRingGroupSettings, LabelPosition = OzA.LabelPosition.Before, Label = "Ringing strategy", Order = 20)]
		public OzRingingStrategyType RingingStrategy { get; set; }

		[DataMember]
		[OzA_Form("CallBusyMember", TabPage = TabPageGeneral, GroupBox = GroupboxRingGroupSettings, LabelPosition = OzA.LabelPosition.After, Label = "", After = "<b>Call member if busy</b>", Order = 30)]
		public bool CallBusyMember { get; set; }

		[DataMember]
		[OzA_Form("RingGroupType", TabPage = TabPageGeneral, GroupBox = GroupboxRingGroupType, LabelPosition = OzA.LabelPosition.Before, Label = "Ring group type", Description= "Please select what type of ring group you wish to configure.", Order = 40, Popup = "Standard ring group - All parties ring, whoever picks up the phone first takes the call.<br>Conference group - All parties who pick up the call take part in a conference call.")]
		public OzRingGroupType RingGroupType { get; set; }

		[DataMember]
		public OzList<string> MemberIDs { get; set; }

		[OzA_Form("Members", TabPage = TabPageGeneral, GroupBox = GroupboxMembers, Type = typeof(OzGPC_ItemSelectorCombo_PbxExtension), LabelPosition = OzA.LabelPosition.After, Label = "Member configuration", Description = "You can configure the ring group members below. Choose an extension from the 'available extensions list' and click 'Add' to add the extension to the members list.", Order=50)]
		public OzRingGroupMemberList Members
		{
			get
			{
				// The cache is built on first read; after deserialization _members is null, so it
				// is rebuilt from MemberIDs here.
				if (_members == null)
					updateMembers();
				return _members;
			}
			set
			{
				_members = value;
				if (_members != null)
					MemberIDs = new OzList<string>(_members.Select(x => x.ID).ToList());
				else
					MemberIDs = new OzList<string>();
			}
		}

		public OzConf_C_PbxExtension_RingGroup()
		{
			// These defaults apply to new configurations; the DataContract serializer does not run
			// this constructor when loading.
			RingTimeInSeconds = 30;
			RingingStrategy = OzRingingStrategyType.RingAll;
			RingGroupType =OzRingGroupType.Standard;
		}

		private void updateMembers()
		{
			// With no IDs, Members is set to an empty list, and through the setter MemberIDs also
			// becomes empty.
			if (MemberIDs == null)
			{
				Members = new OzRingGroupMemberList();
				return;
			}

			var list = new OzRingGroupMemberList();
			foreach (var id in MemberIDs)
			{
				// IDs whose object is missing or has no number are skipped, and assigning Members
				// afterwards also drops those IDs from MemberIDs.
				var member = OzConnectionManager.Instance[id] as IOzPbxExtensionWithNumber;
				if(member!=null)
					list.Add(member);
			}
			Members = list;
		}

		public List<string> GetNumbersToDial()
		{
			// Rebuilds from the current IDs on every call instead of using the cache.
			updateMembers();
			return Members.Select(x => x.ExtensionID).ToList();
		}
	}
}
