/*
 * Stores memory contents as 256-byte blocks tagged with an address, in a list that can be searched
 * by address or sorted by it. Ordering and lookup use the address only.
 */
using System;
using System.Collections.Generic;

namespace MDC4_GUI {
    public class clsDataBlock : IComparable<UInt32> {

        private UInt32 dwAddress;
        private byte[] abData;

        public UInt32 Address {
            get { return dwAddress; }
            set { dwAddress = value; }
        }

        public byte[] Data {
            get { return abData; }
            // Arrays that are not exactly 256 bytes long are ignored, so the old data stays.
            set { if (value.Length == 256) { abData = value; } }
        }

        int IComparable<UInt32>.CompareTo(UInt32 uiAddress) {
            return dwAddress.CompareTo(uiAddress);
        }

    }

    /// <summary>
    /// Used for storing the actual memory values.
    /// </summary>
    public class clsDataBlocks : List<clsDataBlock> {

        /// <summary>
        /// Linear scan of every block; returns the last block with a matching address, or null when
        /// none matches.
        /// </summary>
        public clsDataBlock Find(UInt32 uiAddress) {
            clsDataBlock pResult = null;
            foreach (clsDataBlock pBlock in this) {
                if (pBlock.Address == uiAddress) {
                    pResult = pBlock;
                }
            }
            return pResult; 
        }


        private class clsFindBlock : IComparer<clsDataBlock> {
            int System.Collections.Generic.IComparer<clsDataBlock>.Compare(clsDataBlock bBlock, clsDataBlock bSearch) {
                return bBlock.Address.CompareTo(bSearch.Address);
            }
        }


        public void SortAddress() {
            this.Sort(new clsFindBlock());
        } 
    }
}
