/*
 * Immutable snapshot of a clinical record's status, with the user, time and display text that go
 * with it. The constructor is private, so instances come only from the static factories, one per
 * status.
 */
using System;

namespace TordeNia.Widget.InTray;

public class ClinicalRecordStatusDetails
{
    private ClinicalRecordStatusDetails(ClinicalRecordStatus status, string user, DateTime time,
        string description)
    {
        Status = status;
        User = user;
        Time = time;
        Description = description;
    }

    /// <summary>
    /// Leaves User null and Time at default(DateTime), which is DateTime.MinValue. GetSent does the
    /// same.
    /// </summary>
    public static ClinicalRecordStatusDetails GetNotSaved()
    {
        return new ClinicalRecordStatusDetails(ClinicalRecordStatus.NotSaved, null, default,
            "Record is not saved");
    }

    /// <summary>
    /// Saving, Awaiting and Saved all build the same "user saved at time" text, so only Status
    /// tells them apart. The time is formatted by interpolation in the current culture.
    /// </summary>
    public static ClinicalRecordStatusDetails GetSaving(string user, DateTime time)
    {
        return new ClinicalRecordStatusDetails(ClinicalRecordStatus.Saving, user, time,
            $"{user} saved at {time}");
    }

    public static ClinicalRecordStatusDetails GetAwaiting(string user, DateTime time)
    {
        return new ClinicalRecordStatusDetails(ClinicalRecordStatus.Awaiting, user, time,
            $"{user} saved at {time}");
    }

    public static ClinicalRecordStatusDetails GetSent()
    {
        return new ClinicalRecordStatusDetails(ClinicalRecordStatus.Sent, null, default,
            "Record is sent");
    }

    public static ClinicalRecordStatusDetails GetSaved(string user, DateTime time)
    {
        return new ClinicalRecordStatusDetails(ClinicalRecordStatus.Saved, user, time,
            $"{user} saved at {time}");
    }

    public ClinicalRecordStatus Status { get; }
    public string User { get; }
    public DateTime Time { get; }
    public string Description { get; }
}
