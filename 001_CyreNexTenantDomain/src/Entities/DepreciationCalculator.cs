namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// PT-03 — motor puro de depreciação. Sem efeitos colaterais nem dependência de BD: é uma
/// única fonte de verdade para a projeção do mapa, a validação do período e o plano de
/// contas (CD-11), e é exaustivamente testável.
///
/// Fórmulas (mensais, arredondadas a 2 casas, meio afastado de zero):
///   • Linha reta       (Q7): base = Custo − Residual; quota mensal = base ÷ (vida útil × 12)
///   • Saldo decrescente (Q8): quota mensal = saldo por depreciar (Custo − acumulado) ÷ 12 × taxa
///   • Sum50               : quota mensal = saldo por depreciar × 50% ÷ 12
///
/// A quota é sempre limitada ao que ainda falta depreciar (Custo − Residual − acumulado):
/// em saldo decrescente isso traduz-se numa quota final residual, porque o saldo tende para o
/// valor residual e nunca o atinge no cálculo mensal; na linha reta o limite chega exatamente
/// ao fim da vida útil (a aquisição a meio do ano resulta num último mês mais pequeno).
/// Por isso o depreciado acumulado NUNCA ultrapassa o Custo de aquisição.
/// </summary>
public static class DepreciationCalculator
{
    /// <summary>Prefixo da referência dos lançamentos automáticos: «DEPR:AAAA-MM».</summary>
    public const string ReferencePrefix = "DEPR:";

    /// <summary>Período canónico «AAAA-MM» (textual e ordenável, como no motor fiscal).</summary>
    public static string PeriodKey(int year, int month) => $"{year:0000}-{month:00}";

    /// <summary>Referência do lançamento mensal.</summary>
    public static string JournalReference(int year, int month) => ReferencePrefix + PeriodKey(year, month);

    /// <summary>Lê um período a partir de um texto de tipo «2026-01»/«DEPR:2026-01».</summary>
    public static bool TryParsePeriod(string text, out int year, out int month)
    {
        year = 0;
        month = 0;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }
        // The prefix match is case-sensitive, so "depr:2026-01" fails the length check.
        var s = text.StartsWith(ReferencePrefix, StringComparison.Ordinal) ? text[ReferencePrefix.Length..] : text;
        if (s.Length != 7 || s[4] != '-')
        {
            return false;
        }
        return int.TryParse(s[..4], out year) && int.TryParse(s[5..], out month)
               && month is >= 1 and <= 12;
    }

    /// <summary>
    /// Um bem é elegível no mês quando estava ativo e foi adquirido até ao fim desse mês
    /// (a depreciação começa no mês da aquisição — Q6). A alienação/abate corta a projeção
    /// a partir do mês da saída.
    /// </summary>
    public static bool IsEligible(FixedAsset a, int year, int month)
    {
        if (!a.IsActive)
        {
            return false;
        }
        // This is the last day of the month, e.g. 2024-02-29. Disposal must fall after it, so the
        // disposal month itself is not depreciated.
        var monthEnd = new DateTime(year, month, 1).AddMonths(1).AddDays(-1);
        if (a.AcquisitionDate.Date > monthEnd)
        {
            return false;
        }
        return a.DisposalDate is null || a.DisposalDate.Value.Date > monthEnd;
    }

    /// <summary>Quota mensal para o valor depreciado <paramref name="accumulated"/>.</summary>
    public static decimal MonthlyAmount(FixedAsset a, decimal accumulated)
    {
        var book = a.AcquisitionCost - accumulated;
        decimal raw = 0m;
        if (a.Method == DepreciationMethod.StraightLine && a.UsefulLifeYears > 0)
        {
            // Straight-line ignores the accumulated value, so the amount is constant. Only the cap
            // below changes it.
            raw = (a.AcquisitionCost - a.ResidualValue) / ((decimal)a.UsefulLifeYears * 12m);
        }
        else if (a.Method == DepreciationMethod.DecliningBalance)
        {
            // DecliningRate is an annual fraction. With rate 0.25 and book 1200, the month gets
            // 1200 × 0.25 ÷ 12 = 25.00.
            raw = book * (a.DecliningRate / 12m);
        }
        else if (a.Method == DepreciationMethod.Sum50)
        {
            raw = book * 0.5m / 12m;
        }
        // Rounding happens before the cap, so every amount and accumulated value stays in whole
        // cents.
        raw = Math.Round(raw, 2, MidpointRounding.AwayFromZero);
        // An unknown method or a straight-line life of 0 leaves raw at 0 and yields no
        // depreciation.
        if (raw <= 0)
        {
            return 0m;
        }
        // Nunca depreciar acima do que ainda falta até ao valor residual.
        var remaining = Math.Round(a.AcquisitionCost - a.ResidualValue - accumulated, 2, MidpointRounding.AwayFromZero);
        if (remaining <= 0)
        {
            return 0m;
        }
        // The cap gives the smaller final month. For cost 1000, residual 0 and 3 years, the raw
        // amount is 27.78. After 35 months 972.30 is accumulated, so month 36 gets 27.70 and the
        // total lands exactly on 1000.
        return Math.Min(raw, remaining);
    }

    /// <summary>Linha do mapa mensal.</summary>
    public sealed record ScheduleRow(
        int Year,
        int Month,
        decimal Opening,
        decimal Amount,
        decimal Accumulated,
        decimal Closing)
    {
        public string Period => DepreciationCalculator.PeriodKey(Year, Month);
    }

    /// <summary>
    /// Projeta o mapa mensal a partir de <paramref name="fromYear"/>/<paramref name="fromMonth"/>
    /// (inclusivo; nunca antes do mês da aquisição) até <paramref name="maxMonths"/> meses. Para quando
    /// já não há nada a depreciar ou quando o bem deixa de ser elegível (alienação/abate).
    /// </summary>
    public static System.Collections.Generic.List<ScheduleRow> Project(
        FixedAsset a, decimal accumulated, int fromYear, int fromMonth, int maxMonths)
    {
        var rows = new System.Collections.Generic.List<ScheduleRow>();
        var cursor = new DateTime(fromYear, fromMonth, 1);
        var acq = new DateTime(a.AcquisitionDate.Year, a.AcquisitionDate.Month, 1);
        // This matches IsEligible, which would reject earlier months and end the projection with
        // no rows.
        if (cursor < acq)
        {
            cursor = acq;
        }
        var acc = accumulated;
        for (var i = 0; i < maxMonths; i++)
        {
            if (!IsEligible(a, cursor.Year, cursor.Month))
            {
                break;
            }
            var amount = MonthlyAmount(a, acc);
            if (amount <= 0)
            {
                break;
            }
            // Opening and closing are measured from cost, not residual, so the last closing equals
            // the residual value.
            var opening = a.AcquisitionCost - acc;
            acc += amount;
            rows.Add(new ScheduleRow(cursor.Year, cursor.Month, opening, amount, acc, a.AcquisitionCost - acc));
            cursor = cursor.AddMonths(1);
        }
        return rows;
    }

    /// <summary>
    /// Janela-padrão em meses: desde <paramref name="fromYear"/>/<paramref name="fromMonth"/> (ou o mês da
    /// aquisição, se posterior) até ao mês da aquisição mais a vida útil (pelo menos um ano), nunca menos
    /// de 12 meses nem mais de 50 anos.
    /// </summary>
    public static int DefaultHorizon(FixedAsset a, int fromYear, int fromMonth)
    {
        var acq = new DateTime(a.AcquisitionDate.Year, a.AcquisitionDate.Month, 1);
        // A useful life of 0 is treated as one year.
        var end = acq.AddMonths(Math.Max(1, a.UsefulLifeYears) * 12);
        var from = new DateTime(fromYear, fromMonth, 1);
        if (from < acq)
        {
            from = acq;
        }
        // For acquisition 2024-03, 5 years and from 2025-01, this gives 4 × 12 + 3 − 1 = 50
        // months.
        return Math.Clamp(((end.Year - from.Year) * 12 + end.Month - from.Month), 12, 600);
    }
}
