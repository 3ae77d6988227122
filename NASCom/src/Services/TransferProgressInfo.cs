/*
 * Carries bytes sent so far and the file's total size for progress reporting.
 */
namespace NASCom.Services;

public readonly record struct TransferProgressInfo(long BytesTransferred, long TotalBytes);
