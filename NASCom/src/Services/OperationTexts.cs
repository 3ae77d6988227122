/*
 * A record holding every user-facing string for file transfer, move and delete operations, so
 * callers can pass one complete set of texts around as a single value.
 */
namespace NASCom.Services;

public sealed record OperationTexts(
    string SelectFiles,
    string NoFilesTitle,
    string Transferring,
    string Uploaded,
    string Downloaded,
    string Moving,
    string MovedToNas,
    string MovedToPc,
    string InvalidMove,
    string InvalidMoveTitle,
    string NasMoved,
    string DeleteLocal,
    string DeleteNas,
    string DeleteTitle,
    string FileOperationTitle,
    string TransferTitle,
    string TransferHeading,
    string Preparing,
    string FileOf,
    string Running,
    string BytesOf,
    string BytesTransferred,
    string MoveTargetTitle,
    string TargetDrive,
    string Subfolder,
    string Move,
    string Cancel);
