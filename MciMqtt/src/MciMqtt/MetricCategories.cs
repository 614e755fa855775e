/*
 * Separates metrics that describe properties from metrics that are commands.
 */
namespace MciMqtt
{
    static class MetricCategories
    {
        public enum MetricType { Property, Command };
    }
}
