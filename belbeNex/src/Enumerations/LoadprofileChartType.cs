/*
 * Load-profile chart kinds with explicit numeric values that are not contiguous.
 */
namespace belbeNex.Enumerations
{
    public enum LoadprofileChartType
    {
        LoadprofileColumnChart = 0,
        LoadprofileLineChart = 1,
        /// <summary>
        /// Comparison charts run from 10 to 13, then 14 and 15, followed by 20 and 40 after gaps.
        /// </summary>
        LoadprofileComparisonWithLastYearChart = 10,
        LoadprofileComparisonWithLastMonthChart = 11,
        LoadprofileComparisonWithLastWeekChart = 12,
        LoadprofileComparisonWithLastDayChart = 13,
        LoadprofileSubConsumptions = 14,
        LoadprofilePeakload = 15,
		LoadprofileTemperature=20,
		LoadprofilePowerFactor=40
    }
}
