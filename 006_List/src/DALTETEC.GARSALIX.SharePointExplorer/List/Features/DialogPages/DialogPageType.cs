/*
 * Declares an empty internal class that holds no members and has no behavior.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages
{
    class DialogPageType
    {
    }
}
