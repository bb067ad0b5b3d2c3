// How a rewarded video ad ended.
public enum AdvertResult
{
    Finished,
    Skipped,
    Failed
}
