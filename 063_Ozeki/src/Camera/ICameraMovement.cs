/*
 * Contract for pan, tilt and zoom control. Flags and MaxPreset tell what the camera supports. Each
 * move mode (absolute, continuous and relative) has a read-only maximum speed and a settable
 * current speed for pan, tilt and zoom, and there are also general PanSpeed, TiltSpeed and
 * ZoomSpeed values. Moves take MoveDirection values. Patrol takes a PatrolDirection and a
 * duration, and StopMovement, SetHome and GoToHome complete the set.
 */
namespace Ozeki.Camera
{
    public interface ICameraMovement
    {
        int MaxPreset { get; }
        bool IsPTZSupported { get; }
        bool IsPresetSupported { get; }
        bool IsHomeSupported { get; }

        float MaxAbsolutePanSpeed { get; }
        float MaxAbsoluteTiltSpeed { get; }
        float MaxAbsoluteZoomSpeed { get; }
        float MaxContinuousPanSpeed { get; }
        float MaxContinuousTiltSpeed { get; }
        float MaxContinuousZoomSpeed { get; }
        float MaxRelativePanSpeed { get; }
        float MaxRelativeTiltSpeed { get; }
        float MaxRelativeZoomSpeed { get; }

        float CurrentAbsolutePanSpeed { get; set; }
        float CurrentAbsoluteTiltSpeed { get; set; }
        float CurrentAbsoluteZoomSpeed { get; set; }
        float CurrentContinuousPanSpeed { get; set; }
        float CurrentContinuousTiltSpeed { get; set; }
        float CurrentContinuousZoomSpeed { get; set; }
        float CurrentRelativePanSpeed { get; set; }
        float CurrentRelativeTiltSpeed { get; set; }
        float CurrentRelativeZoomSpeed { get; set; }

        float PanSpeed { get; set; }
        float TiltSpeed { get; set; }
        float ZoomSpeed { get; set; }

        void AbsoluteMove(MoveDirection panTilt, MoveDirection zoom);
        /// <summary>
        /// The defaults are continuousMove true and sec 0, so a call with only a direction asks for
        /// an open-ended move.
        /// </summary>
        void ContinuousMove(MoveDirection panTilt, bool continuousMove = true, double sec = 0);
        void LimitedMovement(MoveDirection panTilt);
        void RelativeMove(MoveDirection panTilt, MoveDirection zoom);
        /// <summary>
        /// sec is nullable with a null default, so a caller can toggle the limit without giving a
        /// time.
        /// </summary>
        void SetPanLimit(bool enabled, double? sec = null);
        void SetTiltLimit(bool enabled, double? sec = null);
        void Zoom(MoveDirection zoom, bool continuousMove = true, double sec = 0);
        void Patrol(PatrolDirection direction, double duration);
        void StopMovement();

        void SetHome();
        void GoToHome();
    }
}
