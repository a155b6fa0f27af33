/*
 * Bundles a list of ICombiBTask items with a cancellation token, an optional progress callback, a
 * Result and a Task<string> into one object. The token and progress settings are fixed at
 * construction. Tasks are appended through Add, while Result and WaitingTask stay publicly
 * settable.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Connection.CombiBTaskInterfaces;

namespace Connection.Dto
{
    public class CombiBTasksDto
    {
        private readonly CancellationToken _cancellationToken;
        public List<ICombiBTask> Tasks { get; private set; }
        public Result Result { get; set; }
        public Task<string> WaitingTask { get; set; }
        public ProgressChangedEventHandler ProgressChangedEventHandler { get; private set; }
        public bool CalculateProgressSteps { get; private set; }
        public CancellationToken CancellationToken {  get { return _cancellationToken; } }

        public CombiBTasksDto( CancellationToken cancellationToken )
        {
            Tasks = new List<ICombiBTask>();
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// The single-token constructor runs first, so Tasks is never null. If only that
        /// constructor is used, the callback stays null and CalculateProgressSteps stays false.
        /// </summary>
        public CombiBTasksDto( ProgressChangedEventHandler progressChangedEventHandler, bool calculateProgressSteps, CancellationToken cancellationToken ) : this( cancellationToken )
        {
            this.ProgressChangedEventHandler = progressChangedEventHandler;
            this.CalculateProgressSteps = calculateProgressSteps;
        }

        public void Add( ICombiBTask task )
        {
            Tasks.Add( task );
        }
    }
}
