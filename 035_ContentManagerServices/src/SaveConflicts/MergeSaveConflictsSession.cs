/*
 * Bundles the identity map, the entity query function and the working data set that all merge
 * strategies of one run share; Company is read from the working data on each access.
 */
using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts;

public class MergeSaveConflictsSession
{
    public MergeSaveConflictsSession(IdentityMap identityMap, Func<Type, Guid, object> queryFunction, WorkingDataSet workingData)
    {
        IdentityMap = identityMap;
        QueryFunction = queryFunction;
        WorkingData = workingData;
    }

    public Company? Company => WorkingData.Company;
    public IdentityMap IdentityMap { get; private set; }
    public Func<Type, Guid, object> QueryFunction { get; private set; }
    public WorkingDataSet WorkingData { get; private set; }
}
