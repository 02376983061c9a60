/*
 * Carries one integer packet value as event data; the constructor sets it, and a public property
 * reads or replaces it later without any validation.
 */
using System;

namespace BLEConnectLib
{
    public class ValueChangeEventArgs : EventArgs
    {
        private int _updatePacket;

        public int UpdatePacket
        {
            get
            {
                return _updatePacket;
            }
            set
            {
                this._updatePacket = value;
            }
        }

        public ValueChangeEventArgs(int updatePacket)
        {
            this._updatePacket = updatePacket;
        }
    }
}
