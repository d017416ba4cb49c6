/*
 * Signals a brick error by marking the affected bricks and firing one camera impulse, one
 * controller vibration and one error sound per call.
 */
using System.Linq;
using System.Collections.Generic;
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration;
using UnityEngine;

namespace TelroDex
{
    public class BrickErrorHandler : SingletonInitializationBehaviour<BrickErrorHandler>
    {
        [SerializeField] private VibrationImpulseTrigger vibrationImpulseTrigger;
        [SerializeField] private CinemachineImpulseTrigger cinemachineImpulseTrigger;
        [SerializeField] private string brickErrorAudioId = "Brick_Error";

        public void ShowBrickError(Brick errorBrick)
        {
            errorBrick.SetError();
            cinemachineImpulseTrigger.Trigger();
            vibrationImpulseTrigger.Trigger();
            AudioController.Play(brickErrorAudioId, errorBrick.WorldPosition);
        }

        public void ShowBrickError(IEnumerable<Brick> errorBricks)
        {
            foreach (var brick in errorBricks)
            {
                // Every brick is marked, but the effects below fire once for the whole group.
                brick.SetError();
            }

            cinemachineImpulseTrigger.Trigger();
            vibrationImpulseTrigger.Trigger();
            // The sound plays once, at the first brick's position, however many bricks were
            // marked.
            AudioController.Play(brickErrorAudioId, errorBricks.FirstOrDefault().WorldPosition);
        }
    }
}
