/*
 * Minimal attachment contract exposing only a read-only Guid Id.
 */
using TordeNia.Widget.Common.ViewModels;
using System;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IAttachment
    {
        Guid Id { get; }
        
    }

}
