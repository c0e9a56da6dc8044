namespace CyreNex.Client.App.Services;

// Rendered email template: subject and body.
public sealed record EmailTemplatePreview(string Subject, string Body);
