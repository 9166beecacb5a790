/*
 * Shows a PqDetails response, with its name and a read flag, as a patient-authored message.
 */
using System;
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.InTray;

public class PqViewModel : MessageViewModel, IPqViewModel
{
    private bool _isReadMessage;

    public PqViewModel(PqDetails pqDetails, string pqName)
    {
        PqDetails = pqDetails;
        PqName = pqName;
        // Creation and last-updated times both come from RespodedAt. If it has no value, both
        // become DateTime.MinValue.
        CreationTime = pqDetails.RespodedAt.GetValueOrDefault();
        LastUpdatedDate = pqDetails.RespodedAt.GetValueOrDefault();
    }

    public override MessageAuthorType AuthorType => MessageAuthorType.Patient;

    public PqDetails PqDetails { get; }

    public string PqName { get; }

    public DateTime LastUpdatedDate { get; }

    public bool IsReadMessage
    {
        get => _isReadMessage;
        set => SetProperty(ref _isReadMessage, value);
    }
}
