/*
 * Shared base for GS1-key encoders. It holds the partition row and company prefix chosen during
 * validation, plus two helpers that subclasses call from SetSourceValidity.
 */
using QuabeVik.Core.Helpers;
using QuabeVik.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuabeVik.Core
{
    public abstract class EpcGlobalTagEncoderBase : TagEncoderBase
    {
        protected EpcGlobalPartitionTableRow partition;
        protected string globalCompanyPrefix;

        protected EpcGlobalPartitionTableRow PartitionForGcpLength(List<EpcGlobalPartitionTableRow> partitionTable, int gcpLength)
        {
            // Only prefix lengths 6 to 12 are looked up; Single throws unless the table has
            // exactly one row with that digit count.
            if (gcpLength < 6 || gcpLength > 12)
            {
                return null;
            }

            return partitionTable.Where(x => x.GcpDigits == gcpLength).Single();
        }

        /// <summary>
        /// Returns the company-prefix length from EpcGlobalValidator. On failure it returns zero or
        /// less after marking the source invalid and setting ErrorMessage, so callers must stop on
        /// any result at or below zero.
        /// </summary>
        protected int GlobalCompanyPrefixLength(string gcpPrefixedString)
        {
            int gcpLength = EpcGlobalValidator.GcpLength(gcpPrefixedString);
            if (gcpLength < 0)
            {
                this.IsSourceDataValid = false;
                this.ErrorMessage = "Source data does not contain a recognised GS1 Global Company Prefix";
                return gcpLength;
            }
            if (gcpLength == 0)
            {
                this.IsSourceDataValid = false;
                this.ErrorMessage = "Source data contains an invalid GS1 Global Company Prefix";
                return gcpLength;
            }

            var gcpString = gcpPrefixedString.Substring(0, gcpLength);
            long gcp = -1;
            if (!long.TryParse(gcpString, out gcp))
            {
                this.IsSourceDataValid = false;
                this.ErrorMessage = "GS1 Global Company Prefix contains non-numeric characters";
                return -1;
            }

            return gcpLength;
        }

    }
}
