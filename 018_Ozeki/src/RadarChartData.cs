/*
 * Radar chart data: line chart data, colors and defaults, with nothing added.
 */
namespace Ozeki
{
    public class RadarChartData : LineChartData
    {
        public RadarChartData()
        {
        }
    }
}
