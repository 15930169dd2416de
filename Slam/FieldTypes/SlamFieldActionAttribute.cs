/*
 * Declares an attribute holding an action type, display name and synchronous flag, each a private
 * field behind a read-write property.
 */
using System;

namespace Slam.FieldTypes
{
    public class SlamFieldActionAttribute : Attribute
    {
        private SlamFieldActionType _actionType;
        private string _displayName;
        private bool _synchronous;

        public SlamFieldActionType ActionType { get => _actionType; set => _actionType = value; }
        public string DisplayName { get => _displayName; set => _displayName = value; }
        /// <summary>
        /// Stays false unless set where the attribute is applied.
        /// </summary>
        public bool Synchronous { get => _synchronous; set => _synchronous = value; }
    }
}
