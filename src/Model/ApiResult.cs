/*
 * Pairs a Result flag with a Message payload of any type T.
 */
namespace Brarinex.App.Model
{
    public class ApiResult<T>
    {
        public bool Result { get; set; }
        public T Message { get; set; }

    }
}
