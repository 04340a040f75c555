/*
 * Option bag for data service requests. The constructor turns preauthentication on and sets
 * MaxRetryCount to 2. UserLanguages stays null, Interactive stays false, and the CancellationToken
 * stays at its default, which never signals cancellation.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    public class SxDataServiceRequestOptions
    {
        private CancellationToken cancellationToken;

        public SxDataServiceRequestOptions()
        {
            Preauthenticate = true;
            // A count of retries, not of total attempts, if callers follow the name.
            MaxRetryCount = 2;
        }

        public IEnumerable<CultureInfo> UserLanguages { get; set; }

        public CancellationToken CancellationToken 
        { 
            get 
            { 
                return cancellationToken; 
            }
            set
            {
                cancellationToken = value;
            }
        }

        public bool Interactive { get; set; }

        public bool Preauthenticate { get; set; }

        public int MaxRetryCount { get; set; }
    }
}
