/*
 * Records the outcome of routing one message: whether it was routed, the rule, the from, selected
 * and through connection IDs, and the action, all persisted through data contract and SQL column
 * attributes. Only IDs and flags are stored. Rule, From, Selected and Through resolve those IDs
 * through singleton managers on first read and cache the objects. Setting a connection property
 * stores both the object and its ID, so the persisted ID follows the cached connection.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzRoutingResult", Namespace = "Ozeki")]
    [OzA_SQLTable("RoutingResult")]
    public class OzRoutingResult
    {
        [DataMember]
        [OzA_SQLColumn("Routed", DataType = OzDataType.Bool)]
        public bool Routed;
        [DataMember]
        [OzA_SQLColumn("RuleID")]
        public string? RuleID;
        [DataMember]
        [OzA_SQLColumn("RuleName")]
        public string? RuleName;
        OzRoutingRule? _rule = null;
        /// <summary>
        /// Read-only and resolved once from RuleID; changing RuleID after the first read does not
        /// change the cached rule.
        /// </summary>
        public OzRoutingRule Rule
        {
            get
            {
                if (this._rule == null)
                    this._rule = OzRoutingRuleManager.Instance[this.RuleID!];
                return this._rule!;
            }
        }
        [DataMember]
        [OzA_SQLColumn("FromConnectionID")]
        public string? FromConnectionID;
        OzC? _fromConnectionReferenceCache = null;
        /// <summary>
        /// A null lookup result is not cached, so the lookup is repeated on each read. Setting null
        /// clears the cache but keeps the old FromConnectionID, so the next read resolves that old
        /// ID again.
        /// </summary>
        public OzC? From
        {
            get
            {
                if (this._fromConnectionReferenceCache == null)
                    this._fromConnectionReferenceCache = OzConnectionManager.Instance[this.FromConnectionID!];
                return this._fromConnectionReferenceCache;
            }
            set
            {
                this._fromConnectionReferenceCache = value;
                if (value != null)
                    this.FromConnectionID = value.ID;
            }
        }
        [DataMember]
        [OzA_SQLColumn("SelectedConnectionID")]
        public string? SelectedConnectionID;
        OzC? _selectedConnectionReferenceCache = null;
        /// <summary>
        /// Works like From, over SelectedConnectionID.
        /// </summary>
        public OzC? Selected
        {
            get
            {
                if (this._selectedConnectionReferenceCache == null)
                    this._selectedConnectionReferenceCache = OzConnectionManager.Instance[this.SelectedConnectionID!];
                return this._selectedConnectionReferenceCache;
            }
            set
            {
                this._selectedConnectionReferenceCache = value;
                if (value != null)
                    this.SelectedConnectionID = value.ID;
            }
        }
        [DataMember]
        [OzA_SQLColumn("ThroughConnectionID")]
        public string? ThroughConnectionID;
        OzC? _throughConnectionReferenceCache = null;
        /// <summary>
        /// The setter is internal, so only this assembly can assign the through connection.
        /// </summary>
        public OzC? Through
        {
            get
            {
                if (this._throughConnectionReferenceCache == null)
                    this._throughConnectionReferenceCache = OzConnectionManager.Instance[this.ThroughConnectionID!];
                return this._throughConnectionReferenceCache!;
            }
            internal set
            {
                this._throughConnectionReferenceCache = value;
                if (value != null)
                    this.ThroughConnectionID = value.ID;
            }
        }
        [DataMember]
        [OzA_SQLColumn("Action")]
        public OzRoutingAction Action;
        /// <summary>
        /// A new result starts unrouted, so ToString reports "Not yet routed" until Routed is set.
        /// </summary>
        public OzRoutingResult()
        {
            this.Routed = false;
        }
        /// <summary>
        /// For a routed result with from ID "c1" and through ID "c2" this gives "c1-&gt;c2"
        /// followed by the action's nice name in brackets; the selected connection is not shown.
        /// </summary>
        public override string ToString()
        {
            if (!this.Routed)
                return "Not yet routed";
            return this.FromConnectionID + "->" + this.ThroughConnectionID + " (" + OzA_NiceTypeName.Get(this.Action) + ")";
        }
    }
}
