/*
 * Folder types and message statuses start at 0, while template types start at 1 and give the three
 * reminder templates values 2-4.
 */
namespace CyreNex.Tenant.Domain.Entities;

public enum EmailFolderType { System = 0, AiAuto = 1, Manual = 2 }

public enum EmailMessageStatus { New = 0, InProgress = 1, Resolved = 2, WaitingForCustomer = 3, NoActionNeeded = 4 }

public enum EmailTemplateType { InvoiceSent = 1, ReminderL1 = 2, ReminderL2 = 3, ReminderL3 = 4, Welcome = 5 }
