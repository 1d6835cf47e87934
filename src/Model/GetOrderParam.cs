/*
 * Identifies a single order to fetch by its OrderNo.
 */
namespace Brarinex.App.Model
{
    public class GetOrderParam
    {
        public string OrderNo { get; set; }
    }
}
