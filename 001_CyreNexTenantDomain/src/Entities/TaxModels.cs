/*
 * Every set starts at 0, so Quebec, Monthly, Draft and TpsTvq are the defaults of unset fields.
 */
namespace CyreNex.Tenant.Domain.Entities;

public enum TaxJurisdiction { Quebec = 0, OtherCanada = 1 }

public enum TaxFilingFrequency { Monthly = 0, Quarterly = 1, Annual = 2 }

public enum TaxFilingStatus { Draft = 0, Ready = 1, Filed = 2, Accepted = 3, Rejected = 4 }

public enum TaxFilingType { TpsTvq = 0, T4 = 1, T5 = 2, Rl1 = 3, RevenusAnnuels = 4 }
