/*
 * Describes one tag found during inventory: its EPC, PC and TID, plus the EPC and PC to be written
 * to it. Building it from TransponderData looks up a supported tag type from the TID, and a match
 * marks the tag as serialised and supplies the MVCS flag. MakeTargetOf sets a command's query and
 * select parameters so that the command selects this tag by its TID or its EPC.
 */
using System;
using System.Linq;
using QuabeVik.Core.Helpers;
using TechnologySolutions.Rfid.AsciiProtocol;
using TechnologySolutions.Rfid.AsciiProtocol.Parameters;

namespace QuabeVik.Core.Models
{
    public class TargetTransponder
    {
        private SupportedTag supportedTag;

        public string Epc { get; set; }
        public int? Pc { get; set; }
        public string TransponderIdentifier { get; set; }
        public bool IsSerialised => SupportedTagType != null;
        public bool IsMVCS
        {
            get
            {
                if (SupportedTagType == null)
                    return false;

                return SupportedTagType.IsMVCS;
            }
        }

        public string NewEpc { get; set; }
        public int? NewPc { get; set; }
        public SupportedTag SupportedTagType { get; private set; }

        public TargetTransponder() {}

        public TargetTransponder(TransponderData tag)
        {
            Epc = tag.Epc;
            Pc = tag.Pc;
            TransponderIdentifier = tag.ReadData;
            SupportedTagType = SupportedTag.Get(TransponderIdentifier);
        }

        public void MakeTargetOf<T>(T command, bool useNewEpc = false) where T : IQueryParameters, ISelectParameters
        {
            // Sets the query and select parameters together so that the select step and the query
            // use the same session.
            command.QuerySession = QuerySession.Session2;
            command.QuerySelect = QuerySelect.AllTags;
            command.QueryTarget = QueryTarget.TargetA;
            command.InventoryOnly = TriState.Yes;
            command.SelectAction = SelectAction.InventoriedNoA;
            command.SelectTarget = SelectTarget.Session_2;

            // Need to add Filters for MVCS tags which must be selected using the User serial number (Mask from 48 bit)
            if (IsSerialised && !string.IsNullOrEmpty(TransponderIdentifier) && TransponderIdentifier.Length > 8)
            {
                // A TID mask starts at offset 0 and covers the whole TID.
                command.SelectBank = Databank.TransponderIdentifier;
                command.SelectData = TransponderIdentifier;
                command.SelectOffset = 0;

            }

            else // Filter as normal against Epc
            {
                command.SelectBank = Databank.ElectronicProductCode;
                // useNewEpc lets the caller find the tag by the EPC just written rather than by
                // the one that was read.
                var epc = (useNewEpc) ? NewEpc : Epc;

                // with 64 bit uid we don't need the full mask as epc is checked against UID
                if (epc.Length >= 64)
                    epc = epc.Substring(0, 64);

                command.SelectData = epc;
                // In the EPC bank the EPC starts after 32 bits of CRC and PC, hence this offset.
                command.SelectOffset = 32;
            }

            // Each hex character is 4 bits, so a 24-character EPC gives 96; a 64-character mask
            // would give 256, so the cap leaves 255.
            command.SelectLength = Math.Min(command.SelectData.Length * 4, 255);
        }
    }
}
