// Stand-in for the absent VoIP SDK: the PBX's local call leg, which the database calls (061) name
// PBXLocalCall. The stand-in's call legs (PBXServerCall, PBXIncomingCall, SIPSessionCall) are IPBXCall.
global using PBXLocalCall = Ozeki.VoIP.IPBXCall;
