/*
 * Plays MP3 files with NAudio in three ways: looping for a set number of seconds, repeating a set
 * number of times, and playing once until done. The looping and counted modes keep their device
 * and stop flag in static fields, so each mode tracks one playback at a time. StopMusic and
 * StopMusicCount only set those flags, which the playback loops poll every 200 ms. Files come from
 * a fixed download folder, apart from shout files, which come from Constant.ShoutFileStorageDir.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using NAudio.Wave;
using System.Threading;
using WelriVan.Infrastructure.Commons;

namespace WelriVan.Infrastructure.Services
{
    public class Mp3Play
    {
        static WaveOutEvent waveOutEvent;
        static Thread playThread;
        static bool stopRequested = false;

        #region 播放mp3 指定次数或者指定时长

        /// <summary>
        /// 播放mp3的函数，可以循环播放
        /// </summary>
        /// <param name="mp3name">mp3的文件名</param>
        /// <param name="playtimes">循环播放的时长（秒）</param>
        public static void PlayTimesmp3(string mp3name,int playtimes)
        {
            // Blocks the caller for playtimes seconds while PlayMusic replays the file on
            // playThread, then requests a stop. For example, playtimes 30 with a 12 s file gives
            // two full plays and a third cut off near 30 s. Any exception, such as a missing file,
            // is swallowed.
            try
            {
                string enterpath =  Path.Combine("C:\\MG\\MG文件下载", mp3name);
                TimeSpan singleMusicTime = TimeSpan.FromSeconds(playtimes);
                using (Mp3FileReader mp3FileReader = new Mp3FileReader(enterpath))
                {
                    TimeSpan timeSpan = mp3FileReader.TotalTime;
                    BlockAlignReductionStream blockAlign = new BlockAlignReductionStream(mp3FileReader);
                    waveOutEvent = new WaveOutEvent();
                    waveOutEvent.Init(blockAlign);
                    // Cleared before the thread starts, so a stop left over from an earlier run
                    // does not end this one at once.
                    stopRequested = false;
                    playThread = new Thread(PlayMusic);
                    playThread.Start(enterpath);
                    Thread.Sleep(singleMusicTime);
                    // The thread sees the flag within about 200 ms, so playback can run slightly
                    // past the requested time.
                    StopMusic();
                }
                Console.WriteLine("播放完成");
            }
            catch
            {
            }

        }
        /// <summary>
        /// 药停止播放时，调用这个函数
        /// </summary>
        public static void StopMusic()
        {
            // Can also end a run early from another thread, though PlayTimesmp3 keeps sleeping
            // until its time is up.
            stopRequested = true;
        }

        private static void PlayMusic(object filePathObj)
        {
            string filePath = (string)filePathObj;

            try
            {
                // Each pass reopens the file and builds a new device, so the track restarts from
                // the beginning until stopRequested is set.
                while (!stopRequested)
                {
                    using (Mp3FileReader mp3FileReader = new Mp3FileReader(filePath))
                    {
                        BlockAlignReductionStream blockAlign = new BlockAlignReductionStream(mp3FileReader);
                        waveOutEvent = new WaveOutEvent();
                        waveOutEvent.Init(blockAlign);
                        waveOutEvent.Play();

                        while (waveOutEvent.PlaybackState == PlaybackState.Playing && !stopRequested)
                        {
                            Thread.Sleep(200);
                        }

                        waveOutEvent.Stop();
                        waveOutEvent.Dispose();
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region 播放mp3 循环指定次数
        static WaveOutEvent waveOutEventCount;
        static bool stopRequestedCount = false;

        /// <summary>
        /// 播放MP3文件
        /// </summary>
        /// <param name="mp3name">MP3文件的文件名</param>
        /// <param name="playtimes">需要播放的次数</param>
        public static async Task PlayTimesmp3Count(string mp3name, int playtimes)
        {
            // Plays the file playtimes times in sequence, awaiting each pass; a value of 0 or less
            // plays nothing. For example, with 3, a StopMusicCount during the second pass ends its
            // polling within 200 ms and skips the third.
            try
            {
                string filePath = Path.Combine("C:\\MG\\MG文件下载", mp3name);
                for (int i = 0; i < playtimes; i++)
                {
                    using (Mp3FileReader mp3FileReader = new Mp3FileReader(filePath))
                    {
                        // Reset on every pass, so each repeat starts unstopped; the outer loop is
                        // ended by isBreakMP3Count, not by this flag.
                        stopRequestedCount = false;
                        waveOutEventCount = new WaveOutEvent();
                        // The handler disposes the instance that raised the event.
                        waveOutEventCount.PlaybackStopped += (s, args) => ((WaveOutEvent)s).Dispose();
                        await PlayMusicAsync(mp3FileReader);
                        // Halts playback if the pass was stopped early; the PlaybackStopped
                        // handler added above disposes the device once playback stops.
                        waveOutEventCount.Stop();
                        if (isBreakMP3Count)
                        {
                            Console.WriteLine("中途停止播放");
                            // Cleared so that the next call to PlayTimesmp3Count is not cut short
                            // by this stop.
                            isBreakMP3Count = false;
                            break;
                        }
                    }
                }
                Console.WriteLine("播放完成");
            }
            catch (Exception ex)
            {
                Console.WriteLine("播放出现错误：" + ex.Message);
            }
        }

        private static async Task PlayMusicAsync(Mp3FileReader mp3FileReader)
        {
            waveOutEventCount.Init(mp3FileReader);
            waveOutEventCount.Play();
            while (waveOutEventCount.PlaybackState == PlaybackState.Playing && !stopRequestedCount)
            {
                await Task.Delay(200);
            }
        }
        static bool isBreakMP3Count = false;
        /// <summary>
        /// 停止播放
        /// </summary>
        public static void StopMusicCount()
        {
            stopRequestedCount = true;
            isBreakMP3Count = true;
        }

        #endregion

        #region 播放单个声音且不阻塞
        /// <summary>
        /// Blocks the calling thread until playback ends, checking once a second; a missing file
        /// only prints a message.
        /// </summary>
        public static void PlayOnemp3(string mp3name)
        {
            string enterpath = Path.Combine("C:\\MG\\MG文件下载", mp3name);

            if (File.Exists(enterpath))
            {
                using (AudioFileReader mp3FileReader = new AudioFileReader(enterpath))
                {
                    using (WaveOutEvent waveOutEvent = new WaveOutEvent())
                    {
                        waveOutEvent.Init(mp3FileReader);
                        waveOutEvent.Play();
                        while (waveOutEvent.PlaybackState == PlaybackState.Playing)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }
            }
            else
            {
                Console.WriteLine("文件不存在！");
            }
        }
        #endregion

        #region 播放喊话
        /// <summary>
        /// 播放一次喊话文件（位于 Constant.ShoutFileStorageDir），播放结束后返回
        /// </summary>
        public static async Task PlayShoutMP3(string fileName)
        {
            // There is no try around the open, so an exception from a missing or unreadable file
            // reaches the awaiting caller; the reader and the device are both disposed after
            // playback.
            using (Mp3FileReader mp3FileReader = new Mp3FileReader(Path.Combine(Constant.ShoutFileStorageDir, fileName)))
            using (WaveOutEvent waveOut = new WaveOutEvent())
            {
                waveOut.Init(mp3FileReader);
                waveOut.Play();
                while (waveOut.PlaybackState == PlaybackState.Playing)
                {
                    await Task.Delay(200);
                }
            }
        }
        #endregion
    }
}
