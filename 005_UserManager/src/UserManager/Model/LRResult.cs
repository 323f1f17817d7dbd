/*
 * Carries success and accumulated error text for data calls. SetError marks failure and appends
 * each message on a new line, and AddResult folds in another result's failure. LRResultAsync
 * awaits its queued tasks together and merges their outcomes into one result.
 */
namespace UserManager.Model
{
    public class LRResult
    {
        public bool Success { get; set; } = true;

        public string Error { get; set; } = "";

        public void SetError(string error)
        {
            Success = false;
            Error = Error.Length == 0 ? error : Error + "\r\n" + error;
        }

        public void AddResult(LRResult result)
        {
            if (!result.Success) SetError(result.Error);
        }
    }

    public class LRResult<T> : LRResult
    {
        public T? ReturnValue { get; set; }
    }

    // Awaits several data tasks together; the list is emptied for reuse
    public class LRResultAsync
    {
        private List<Task<LRResult>> _tasks = new List<Task<LRResult>>();

        public void AddTask(Task<LRResult> task)
        {
            _tasks.Add(task);
        }

        public async Task<LRResult> AwaitResults()
        {
            Task<LRResult>[] Tasks = _tasks.ToArray();
            // The list is cleared before awaiting, so tasks added meanwhile belong to the next
            // batch.
            _tasks.Clear();
            LRResult Result = new LRResult();
            foreach (LRResult r in await Task.WhenAll(Tasks)) Result.AddResult(r);
            return Result;
        }
    }
}
