/*
 * Holds the data of a triggered action, a kind of triggering action, as plain get/set properties
 * over private fields with no checks on the values. The constructor sets the inherited
 * TriggeringActionType and gives StateInfo an object, while the Guids stay empty, the counts zero
 * and the key null until set.
 */
using System;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.TriggeringActions;

namespace zenririx.Common.ServiceData.TriggeringActions.TriggeredActions
{
    public class TriggeredActionDTO : TriggeringActionDTO
    {
        private Guid _referenceId;
        private int _id;
        private Guid _targetListId;
        private TriggerType _trigger;
        private InfoModel _StateInfo;
        private int _errorsCount;
        private Guid _customerIdentifier;
        private string _apiKey;

        public TriggeredActionDTO() {
            // Each instance built through this constructor reports itself as Triggered, so callers
            // need not set the type.
            TriggeringActionType = TriggeringActionType.Triggered;
            // Starting with a fresh InfoModel means StateInfo is not null on a new object, though
            // its setter still accepts null later.
            StateInfo = new InfoModel();
        }

        public Guid ReferenceId
        {
            get { return this._referenceId; }
            set { this._referenceId = value; }
        }

        public int Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        public Guid TargetListId
        {
            get { return this._targetListId; }
            set { this._targetListId = value; }
        }

        public TriggerType Trigger
        {
            get { return this._trigger; }
            set { this._trigger = value; }
        }

        public InfoModel StateInfo
        {
            get { return this._StateInfo; }
            set { this._StateInfo = value; }
        }

        /// <summary>
        /// Int32 is the same type as the int field; nothing keeps the count from going negative.
        /// </summary>
        public Int32 ErrorsCount
        {
            get { return this._errorsCount; }
            set { this._errorsCount = value; }
        }
        
        public Guid CustomerIdentifier
        {
            get { return this._customerIdentifier; }
            set { this._customerIdentifier = value; }
        }

        public string APIKey
        {
            get { return this._apiKey; }
            set { this._apiKey = value; }
        }
    }
}
