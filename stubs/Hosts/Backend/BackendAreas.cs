// The areas of the talnoVik backend API that the stand-in serves: one file each, listed here once.
using System;
using Microsoft.AspNetCore.Builder;

namespace Hosts.Backend
{
    public static class BackendAreas
    {
        public static readonly Action<WebApplication, BackendStore>[] All =
        {
            AuthRoutes.Map,
            PracticeRoutes.Map,
            PatientRoutes.Map,
            InTrayRoutes.Map,
            TriageRoutes.Map,
            FailedMessageRoutes.Map,
            ReferenceDataRoutes.Map,
            TemplateRoutes.Map,
            GreetingRoutes.Map,
            InstallerRoutes.Map,
            ReportRoutes.Map,
            MessagingRoutes.Map,
            AttachmentRoutes.Map,
            ContactRoutes.Map,
            VideoRoutes.Map,
            NhsRoutes.Map,
            SelfbookRoutes.Map,
        };
    }
}
