/*
 * Wraps an async callback behind PresentAsync, and the callback held by Empty returns an already
 * completed task, so calling it does nothing.
 */
using System;
using System.Threading.Tasks;

namespace Misalio
{
    class ReviewPresenter
    {
        private readonly Func<Task> _presentAsync;

        public ReviewPresenter(Func<Task> presentAsync)
        {
            _presentAsync = presentAsync;
        }

        public Task PresentAsync()
        {
            return _presentAsync();
        }

        public static ReviewPresenter Empty = new ReviewPresenter(presentAsync: () => Task.CompletedTask);
    }
}
