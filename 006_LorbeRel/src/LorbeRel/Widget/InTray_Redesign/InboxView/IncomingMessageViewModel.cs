/*
 * Patient-authored message view model that adds a read flag, which is stored through the base
 * SetProperty helper.
 */
using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.InTray;

public class IncomingMessageViewModel : MessageViewModel
{
    private bool _isReadMessage;

    public IncomingMessageViewModel()
    {
    }

    public override MessageAuthorType AuthorType => MessageAuthorType.Patient;

    public bool IsReadMessage
    {
        get => _isReadMessage;
        set => SetProperty(ref _isReadMessage, value);
    }
}
