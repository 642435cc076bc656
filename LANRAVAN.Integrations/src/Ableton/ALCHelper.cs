using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Music.Tempo;
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;

namespace LANRAVAN.Integrations.Ableton
{
    public static class ALCHelper
    {
        /// <summary>
        /// Time in seconds of the second warp marker, which is 1/32 of a second. It pairs with
        /// _defaultSecTimeDeltaMicrosec, so keep both in step.
        /// </summary>
        private static readonly double _defaultSecTimeDelta = 0.03125;
        /// <summary>
        /// This must stay equal to _defaultSecTimeDelta expressed in microseconds: 0.03125 s ×
        /// 1,000,000 = 31250. The first warp marker takes its seconds from one constant and its
        /// beats from the other. Changing one without the other would bend the warp between the
        /// first two markers.
        /// </summary>
        private static readonly long _defaultSecTimeDeltaMicrosec = 31250;
        /// <summary>
        /// Template for the whole clip document, with placeholders of the form %%TOKEN%% filled in
        /// by WriteALCFile. The XML declaration must stay the very first characters of the string,
        /// straight after the opening quote, since text before it makes the document invalid. Its
        /// UTF-8 declaration matches the Encoding.UTF8 bytes that Zip produces. Every placeholder
        /// here needs a matching Replace call, or the literal token ends up in the saved file.
        /// </summary>
        private static string _xmlTemplate= @"<?xml version=""1.0"" encoding=""UTF-8""?>
                                            <Ableton MajorVersion=""5"" MinorVersion=""10.0_377"" SchemaChangeCount=""3"" Creator=""Ableton Live 10.1.30"" Revision=""fc0fea66dc1b6378c41d79c15fae47660f1ff244"">
                                              <LiveSet>
                                                <NextPointeeId Value=""667"" />
                                                <OverwriteProtectionNumber Value=""2561"" />
                                                <LomId Value=""0"" />
                                                <LomIdView Value=""0"" />
                                                <Tracks>
                                                  <AudioTrack Id=""0"">
                                                    <LomId Value=""0"" />
                                                    <LomIdView Value=""0"" />
                                                    <IsContentSelected Value=""false"" />
                                                    <EnvelopeModePreferred Value=""false"" />
                                                    <TrackDelay>
                                                      <Value Value=""0"" />
                                                      <IsValueSampleBased Value=""false"" />
                                                    </TrackDelay>
                                                    <Name>
                                                      <EffectiveName Value=""%%NAME%%"" />
                                                      <UserName Value="""" />
                                                      <Annotation Value="""" />
                                                      <MemorizedFirstClipName Value=""%%NAME%%"" />
                                                    </Name>
                                                    <ColorIndex Value=""145"" />
                                                    <AutomationEnvelopes>
                                                      <Envelopes />
                                                    </AutomationEnvelopes>
                                                    <TrackGroupId Value=""-1"" />
                                                    <TrackUnfolded Value=""true"" />
                                                    <DevicesListWrapper LomId=""0"" />
                                                    <ClipSlotsListWrapper LomId=""0"" />
                                                    <ViewData Value=""{}"" />
                                                    <SavedPlayingSlot Value=""-1"" />
                                                    <SavedPlayingOffset Value=""0"" />
                                                    <Freeze Value=""false"" />
                                                    <VelocityDetail Value=""0"" />
                                                    <NeedArrangerRefreeze Value=""true"" />
                                                    <PostProcessFreezeClips Value=""0"" />
                                                    <DeviceChain>
                                                      <AutomationLanes>
                                                        <AutomationLanes>
                                                          <AutomationLane Id=""0"">
                                                            <SelectedDevice Value=""0"" />
                                                            <SelectedEnvelope Value=""0"" />
                                                            <IsContentSelected Value=""false"" />
                                                            <LaneHeight Value=""68"" />
                                                          </AutomationLane>
                                                        </AutomationLanes>
                                                        <AreAdditionalAutomationLanesFolded Value=""false"" />
                                                      </AutomationLanes>
                                                      <ClipEnvelopeChooserViewState>
                                                        <SelectedDevice Value=""0"" />
                                                        <SelectedEnvelope Value=""0"" />
                                                        <PreferModulationVisible Value=""false"" />
                                                      </ClipEnvelopeChooserViewState>
                                                      <AudioInputRouting>
                                                        <Target Value=""AudioIn/External/M1"" />
                                                        <UpperDisplayString Value=""Ext. In"" />
                                                        <LowerDisplayString Value=""2"" />
                                                      </AudioInputRouting>
                                                      <MidiInputRouting>
                                                        <Target Value=""MidiIn/External.All/-1"" />
                                                        <UpperDisplayString Value=""Ext: All Ins"" />
                                                        <LowerDisplayString Value="""" />
                                                      </MidiInputRouting>
                                                      <AudioOutputRouting>
                                                        <Target Value=""AudioOut/Master"" />
                                                        <UpperDisplayString Value=""Master"" />
                                                        <LowerDisplayString Value="""" />
                                                      </AudioOutputRouting>
                                                      <MidiOutputRouting>
                                                        <Target Value=""MidiOut/None"" />
                                                        <UpperDisplayString Value=""None"" />
                                                        <LowerDisplayString Value="""" />
                                                      </MidiOutputRouting>
                                                      <Mixer>
                                                        <LomId Value=""0"" />
                                                        <LomIdView Value=""0"" />
                                                        <IsExpanded Value=""true"" />
                                                        <On>
                                                          <LomId Value=""0"" />
                                                          <Manual Value=""true"" />
                                                          <AutomationTarget Id=""340"">
                                                            <LockEnvelope Value=""0"" />
                                                          </AutomationTarget>
                                                          <MidiCCOnOffThresholds>
                                                            <Min Value=""64"" />
                                                            <Max Value=""127"" />
                                                          </MidiCCOnOffThresholds>
                                                        </On>
                                                        <ParametersListWrapper LomId=""0"" />
                                                        <LastSelectedTimeableIndex Value=""0"" />
                                                        <LastSelectedClipEnvelopeIndex Value=""0"" />
                                                        <LastPresetRef>
                                                          <Value />
                                                        </LastPresetRef>
                                                        <LockedScripts />
                                                        <IsFolded Value=""false"" />
                                                        <ShouldShowPresetName Value=""false"" />
                                                        <UserName Value="""" />
                                                        <Annotation Value="""" />
                                                        <SourceContext>
                                                          <Value />
                                                        </SourceContext>
                                                        <Sends />
                                                        <Speaker>
                                                          <LomId Value=""0"" />
                                                          <Manual Value=""true"" />
                                                          <AutomationTarget Id=""341"">
                                                            <LockEnvelope Value=""0"" />
                                                          </AutomationTarget>
                                                          <MidiCCOnOffThresholds>
                                                            <Min Value=""64"" />
                                                            <Max Value=""127"" />
                                                          </MidiCCOnOffThresholds>
                                                        </Speaker>
                                                        <SoloSink Value=""false"" />
                                                        <PanMode Value=""0"" />
                                                        <Pan>
                                                          <LomId Value=""0"" />
                                                          <Manual Value=""0"" />
                                                          <MidiControllerRange>
                                                            <Min Value=""-1"" />
                                                            <Max Value=""1"" />
                                                          </MidiControllerRange>
                                                          <AutomationTarget Id=""342"">
                                                            <LockEnvelope Value=""0"" />
                                                          </AutomationTarget>
                                                          <ModulationTarget Id=""343"">
                                                            <LockEnvelope Value=""0"" />
                                                          </ModulationTarget>
                                                        </Pan>
                                                        <SplitStereoPanL>
                                                          <LomId Value=""0"" />
                                                          <Manual Value=""-1"" />
                                                          <MidiControllerRange>
                                                            <Min Value=""-1"" />
                                                            <Max Value=""1"" />
                                                          </MidiControllerRange>
                                                          <AutomationTarget Id=""344"">
                                                            <LockEnvelope Value=""0"" />
                                                          </AutomationTarget>
                                                          <ModulationTarget Id=""345"">
                                                            <LockEnvelope Value=""0"" />
                                                          </ModulationTarget>
                                                        </SplitStereoPanL>
                                                        <SplitStereoPanR>
                                                          <LomId Value=""0"" />
                                                          <Manual Value=""1"" />
                                                          <MidiControllerRange>
                                                            <Min Value=""-1"" />
                                                            <Max Value=""1"" />
                                                          </MidiControllerRange>
                                                          <AutomationTarget Id=""346"">
                                                            <LockEnvelope Value=""0"" />
                                                          </AutomationTarget>
                                                          <ModulationTarget Id=""347"">
                                                            <LockEnvelope Value=""0"" />
                                                          </ModulationTarget>
                                                        </SplitStereoPanR>
                                                        <Volume>
                                                          <LomId Value=""0"" />
                                                          <Manual Value=""1"" />
                                                          <MidiControllerRange>
                                                            <Min Value=""0.0003162277571"" />
                                                            <Max Value=""1.99526238"" />
                                                          </MidiControllerRange>
                                                          <AutomationTarget Id=""348"">
                                                            <LockEnvelope Value=""0"" />
                                                          </AutomationTarget>
                                                          <ModulationTarget Id=""349"">
                                                            <LockEnvelope Value=""0"" />
                                                          </ModulationTarget>
                                                        </Volume>
                                                        <ViewStateSesstionTrackWidth Value=""93"" />
                                                        <CrossFadeState>
                                                          <LomId Value=""0"" />
                                                          <Manual Value=""1"" />
                                                          <AutomationTarget Id=""350"">
                                                            <LockEnvelope Value=""0"" />
                                                          </AutomationTarget>
                                                        </CrossFadeState>
                                                        <SendsListWrapper LomId=""0"" />
                                                      </Mixer>
                                                      <MainSequencer>
                                                        <LomId Value=""0"" />
                                                        <LomIdView Value=""0"" />
                                                        <IsExpanded Value=""true"" />
                                                        <On>
                                                          <LomId Value=""0"" />
                                                          <Manual Value=""true"" />
                                                          <AutomationTarget Id=""351"">
                                                            <LockEnvelope Value=""0"" />
                                                          </AutomationTarget>
                                                          <MidiCCOnOffThresholds>
                                                            <Min Value=""64"" />
                                                            <Max Value=""127"" />
                                                          </MidiCCOnOffThresholds>
                                                        </On>
                                                        <ParametersListWrapper LomId=""0"" />
                                                        <LastSelectedTimeableIndex Value=""0"" />
                                                        <LastSelectedClipEnvelopeIndex Value=""0"" />
                                                        <LastPresetRef>
                                                          <Value />
                                                        </LastPresetRef>
                                                        <LockedScripts />
                                                        <IsFolded Value=""false"" />
                                                        <ShouldShowPresetName Value=""true"" />
                                                        <UserName Value="""" />
                                                        <Annotation Value="""" />
                                                        <SourceContext>
                                                          <Value />
                                                        </SourceContext>
                                                        <ClipSlotList>
                                                          <ClipSlot Id=""0"">
                                                            <LomId Value=""0"" />
                                                            <ClipSlot>
                                                              <Value>
                                                                <AudioClip Id=""0"" Time=""0"">
                                                                  <LomId Value=""0"" />
                                                                  <LomIdView Value=""0"" />
                                                                  <CurrentStart Value=""0"" />
                                                                  <CurrentEnd Value=""%%DURATIONBEATS%%"" />
                                                                  <Loop>
                                                                    <LoopStart Value=""0"" />
                                                                    <LoopEnd Value=""%%DURATIONBEATS%%"" />
                                                                    <StartRelative Value=""0"" />
                                                                    <LoopOn Value=""true"" />
                                                                    <OutMarker Value=""%%DURATIONBEATS%%"" />
                                                                    <HiddenLoopStart Value=""0"" />
                                                                    <HiddenLoopEnd Value=""%%DURATIONBEATS%%"" />
                                                                  </Loop>
                                                                  <Name Value=""%%NAME%%"" />
                                                                  <Annotation Value="""" />
                                                                  <ColorIndex Value=""%%COLORINDEX%%"" />
                                                                  <LaunchMode Value=""0"" />
                                                                  <LaunchQuantisation Value=""0"" />
                                                                  <TimeSignature>
                                                                    <TimeSignatures>
                                                                      <RemoteableTimeSignature Id=""0"">
                                                                        <Numerator Value=""4"" />
                                                                        <Denominator Value=""4"" />
                                                                        <Time Value=""0"" />
                                                                      </RemoteableTimeSignature>
                                                                    </TimeSignatures>
                                                                  </TimeSignature>
                                                                  <Envelopes>
                                                                    <Envelopes />
                                                                  </Envelopes>
                                                                  <ScrollerTimePreserver>
                                                                    <LeftTime Value=""0"" />
                                                                    <RightTime Value=""%%DURATIONBEATS%%"" />
                                                                  </ScrollerTimePreserver>
                                                                  <TimeSelection>
                                                                    <AnchorTime Value=""0"" />
                                                                    <OtherTime Value=""0"" />
                                                                  </TimeSelection>
                                                                  <Legato Value=""false"" />
                                                                  <Ram Value=""false"" />
                                                                  <GrooveSettings>
                                                                    <GrooveId Value=""-1"" />
                                                                  </GrooveSettings>
                                                                  <Disabled Value=""false"" />
                                                                  <VelocityAmount Value=""0"" />
                                                                  <FollowTime Value=""4"" />
                                                                  <FollowActionA Value=""0"" />
                                                                  <FollowActionB Value=""0"" />
                                                                  <FollowChanceA Value=""1"" />
                                                                  <FollowChanceB Value=""0"" />
                                                                  <Grid>
                                                                    <FixedNumerator Value=""1"" />
                                                                    <FixedDenominator Value=""16"" />
                                                                    <GridIntervalPixel Value=""20"" />
                                                                    <Ntoles Value=""2"" />
                                                                    <SnapToGrid Value=""true"" />
                                                                    <Fixed Value=""false"" />
                                                                  </Grid>
                                                                  <FreezeStart Value=""0"" />
                                                                  <FreezeEnd Value=""0"" />
                                                                  <IsWarped Value=""true"" />
                                                                  <SampleRef>
                                                                 	<FileRef>
													                    <HasRelativePath Value=""true"" />
													                    <RelativePathType Value=""1"" />
													                    <Name Value=""%%FILENAME%%"" />
													                    <Type Value=""1"" />
													                    <LivePackName Value="""" />
													                    <LivePackId Value="""" />
												                    </FileRef>
                                                                    <LastModDate Value=""1615385724"" />
                                                                    <SourceContext />
                                                                    <SampleUsageHint Value=""0"" />
                                                                    <DefaultDuration Value=""%%DURATIONINSAMPLES%%"" />
                                                                    <DefaultSampleRate Value=""%%SAMPLERATE%%"" />
                                                                  </SampleRef>
                                                                  <Onsets>
                                                                    <UserOnsets />
                                                                    <HasUserOnsets Value=""false"" />
                                                                  </Onsets>
                                                                  <WarpMode Value=""6"" />
                                                                  <GranularityTones Value=""30"" />
                                                                  <GranularityTexture Value=""65"" />
                                                                  <FluctuationTexture Value=""25"" />
                                                                  <TransientResolution Value=""6"" />
                                                                  <TransientLoopMode Value=""2"" />
                                                                  <TransientEnvelope Value=""100"" />
                                                                  <ComplexProFormants Value=""100"" />
                                                                  <ComplexProEnvelope Value=""128"" />
                                                                  <Sync Value=""true"" />
                                                                  <HiQ Value=""true"" />
                                                                  <Fade Value=""true"" />
                                                                  <Fades>
                                                                    <FadeInLength Value=""0"" />
                                                                    <FadeOutLength Value=""0"" />
                                                                    <ClipFadesAreInitialized Value=""true"" />
                                                                    <CrossfadeInState Value=""0"" />
                                                                    <FadeInCurveSkew Value=""0"" />
                                                                    <FadeInCurveSlope Value=""0"" />
                                                                    <FadeOutCurveSkew Value=""0"" />
                                                                    <FadeOutCurveSlope Value=""0"" />
                                                                    <IsDefaultFadeIn Value=""true"" />
                                                                    <IsDefaultFadeOut Value=""true"" />
                                                                  </Fades>
                                                                  <PitchCoarse Value=""0"" />
                                                                  <PitchFine Value=""0"" />
                                                                  <SampleVolume Value=""1"" />
                                                                  <MarkerDensity Value=""2"" />
                                                                  <AutoWarpTolerance Value=""4"" />
                                                                  <WarpMarkers>
                                                                    <WarpMarker Id=""0"" SecTime=""0"" BeatTime=""0"" />
                                                                    <WarpMarker Id=""1"" SecTime=""%%SECTIME1%%"" BeatTime=""%%BEATTIME1%%"" />
                                                                    <WarpMarker Id=""2"" SecTime=""%%SECTIME2%%"" BeatTime=""%%BEATTIME2%%"" />
                                                                  </WarpMarkers>
                                                                  <SavedWarpMarkersForStretched />
                                                                  <MarkersGenerated Value=""true"" />
                                                                  <IsSongTempoMaster Value=""false"" />
                                                                </AudioClip>
                                                              </Value>
                                                            </ClipSlot>
                                                            <HasStop Value=""true"" />
                                                            <NeedRefreeze Value=""true"" />
                                                          </ClipSlot>
                                                        </ClipSlotList>
                                                        <MonitoringEnum Value=""2"" />
                                                        <Sample>
                                                          <ArrangerAutomation>
                                                            <Events />
                                                            <AutomationTransformViewState>
                                                              <IsTransformPending Value=""false"" />
                                                              <TimeAndValueTransforms />
                                                            </AutomationTransformViewState>
                                                          </ArrangerAutomation>
                                                        </Sample>
                                                        <VolumeModulationTarget Id=""352"">
                                                          <LockEnvelope Value=""0"" />
                                                        </VolumeModulationTarget>
                                                        <TranspositionModulationTarget Id=""353"">
                                                          <LockEnvelope Value=""0"" />
                                                        </TranspositionModulationTarget>
                                                        <GrainSizeModulationTarget Id=""354"">
                                                          <LockEnvelope Value=""0"" />
                                                        </GrainSizeModulationTarget>
                                                        <FluxModulationTarget Id=""355"">
                                                          <LockEnvelope Value=""0"" />
                                                        </FluxModulationTarget>
                                                        <SampleOffsetModulationTarget Id=""356"">
                                                          <LockEnvelope Value=""0"" />
                                                        </SampleOffsetModulationTarget>
                                                        <PitchViewScrollPosition Value=""-1073741824"" />
                                                        <SampleOffsetModulationScrollPosition Value=""-1073741824"" />
                                                        <Recorder>
                                                          <IsArmed Value=""false"" />
                                                          <TakeCounter Value=""1"" />
                                                        </Recorder>
                                                      </MainSequencer>
                                                      <FreezeSequencer>
                                                        <LomId Value=""0"" />
                                                        <LomIdView Value=""0"" />
                                                        <IsExpanded Value=""true"" />
                                                        <On>
                                                          <LomId Value=""0"" />
                                                          <Manual Value=""true"" />
                                                          <AutomationTarget Id=""357"">
                                                            <LockEnvelope Value=""0"" />
                                                          </AutomationTarget>
                                                          <MidiCCOnOffThresholds>
                                                            <Min Value=""64"" />
                                                            <Max Value=""127"" />
                                                          </MidiCCOnOffThresholds>
                                                        </On>
                                                        <ParametersListWrapper LomId=""0"" />
                                                        <LastSelectedTimeableIndex Value=""0"" />
                                                        <LastSelectedClipEnvelopeIndex Value=""0"" />
                                                        <LastPresetRef>
                                                          <Value />
                                                        </LastPresetRef>
                                                        <LockedScripts />
                                                        <IsFolded Value=""false"" />
                                                        <ShouldShowPresetName Value=""true"" />
                                                        <UserName Value="""" />
                                                        <Annotation Value="""" />
                                                        <SourceContext>
                                                          <Value />
                                                        </SourceContext>
                                                        <ClipSlotList>
                                                          <ClipSlot Id=""0"">
                                                            <LomId Value=""0"" />
                                                            <ClipSlot>
                                                              <Value />
                                                            </ClipSlot>
                                                            <HasStop Value=""true"" />
                                                            <NeedRefreeze Value=""true"" />
                                                          </ClipSlot>
                                                        </ClipSlotList>
                                                        <MonitoringEnum Value=""1"" />
                                                        <Sample>
                                                          <ArrangerAutomation>
                                                            <Events />
                                                            <AutomationTransformViewState>
                                                              <IsTransformPending Value=""false"" />
                                                              <TimeAndValueTransforms />
                                                            </AutomationTransformViewState>
                                                          </ArrangerAutomation>
                                                        </Sample>
                                                        <VolumeModulationTarget Id=""358"">
                                                          <LockEnvelope Value=""0"" />
                                                        </VolumeModulationTarget>
                                                        <TranspositionModulationTarget Id=""359"">
                                                          <LockEnvelope Value=""0"" />
                                                        </TranspositionModulationTarget>
                                                        <GrainSizeModulationTarget Id=""360"">
                                                          <LockEnvelope Value=""0"" />
                                                        </GrainSizeModulationTarget>
                                                        <FluxModulationTarget Id=""361"">
                                                          <LockEnvelope Value=""0"" />
                                                        </FluxModulationTarget>
                                                        <SampleOffsetModulationTarget Id=""362"">
                                                          <LockEnvelope Value=""0"" />
                                                        </SampleOffsetModulationTarget>
                                                        <PitchViewScrollPosition Value=""-1073741824"" />
                                                        <SampleOffsetModulationScrollPosition Value=""-1073741824"" />
                                                        <Recorder>
                                                          <IsArmed Value=""false"" />
                                                          <TakeCounter Value=""1"" />
                                                        </Recorder>
                                                      </FreezeSequencer>
                                                      <DeviceChain>
                                                        <Devices />
                                                      </DeviceChain>
                                                    </DeviceChain>
                                                  </AudioTrack>
                                                </Tracks>
                                                <MasterTrack>
                                                  <LomId Value=""0"" />
                                                  <LomIdView Value=""0"" />
                                                  <IsContentSelected Value=""false"" />
                                                  <EnvelopeModePreferred Value=""false"" />
                                                  <TrackDelay>
                                                    <Value Value=""0"" />
                                                    <IsValueSampleBased Value=""false"" />
                                                  </TrackDelay>
                                                  <Name>
                                                    <EffectiveName Value=""Master"" />
                                                    <UserName Value="""" />
                                                    <Annotation Value="""" />
                                                    <MemorizedFirstClipName Value="""" />
                                                  </Name>
                                                  <ColorIndex Value=""0"" />
                                                  <AutomationEnvelopes>
                                                    <Envelopes>
                                                      <AutomationEnvelope Id=""0"">
                                                        <EnvelopeTarget>
                                                          <PointeeId Value=""14"" />
                                                        </EnvelopeTarget>
                                                        <Automation>
                                                          <Events>
                                                            <EnumEvent Id=""1"" Time=""-63072000"" Value=""201"" />
                                                          </Events>
                                                          <AutomationTransformViewState>
                                                            <IsTransformPending Value=""false"" />
                                                            <TimeAndValueTransforms />
                                                          </AutomationTransformViewState>
                                                        </Automation>
                                                      </AutomationEnvelope>
                                                      <AutomationEnvelope Id=""1"">
                                                        <EnvelopeTarget>
                                                          <PointeeId Value=""12"" />
                                                        </EnvelopeTarget>
                                                        <Automation>
                                                          <Events>
                                                            <FloatEvent Id=""1"" Time=""-63072000"" Value=""120"" />
                                                          </Events>
                                                          <AutomationTransformViewState>
                                                            <IsTransformPending Value=""false"" />
                                                            <TimeAndValueTransforms />
                                                          </AutomationTransformViewState>
                                                        </Automation>
                                                      </AutomationEnvelope>
                                                    </Envelopes>
                                                  </AutomationEnvelopes>
                                                  <TrackGroupId Value=""-1"" />
                                                  <TrackUnfolded Value=""false"" />
                                                  <DevicesListWrapper LomId=""0"" />
                                                  <ClipSlotsListWrapper LomId=""0"" />
                                                  <ViewData Value=""{}"" />
                                                  <DeviceChain>
                                                    <AutomationLanes>
                                                      <AutomationLanes>
                                                        <AutomationLane Id=""0"">
                                                          <SelectedDevice Value=""0"" />
                                                          <SelectedEnvelope Value=""0"" />
                                                          <IsContentSelected Value=""false"" />
                                                          <LaneHeight Value=""68"" />
                                                        </AutomationLane>
                                                      </AutomationLanes>
                                                      <AreAdditionalAutomationLanesFolded Value=""false"" />
                                                    </AutomationLanes>
                                                    <ClipEnvelopeChooserViewState>
                                                      <SelectedDevice Value=""0"" />
                                                      <SelectedEnvelope Value=""0"" />
                                                      <PreferModulationVisible Value=""false"" />
                                                    </ClipEnvelopeChooserViewState>
                                                    <AudioInputRouting>
                                                      <Target Value=""AudioIn/External/S0"" />
                                                      <UpperDisplayString Value=""Ext. In"" />
                                                      <LowerDisplayString Value=""1/2"" />
                                                    </AudioInputRouting>
                                                    <MidiInputRouting>
                                                      <Target Value=""MidiIn/External.All/-1"" />
                                                      <UpperDisplayString Value=""Ext: All Ins"" />
                                                      <LowerDisplayString Value="""" />
                                                    </MidiInputRouting>
                                                    <AudioOutputRouting>
                                                      <Target Value=""AudioOut/External/S0"" />
                                                      <UpperDisplayString Value=""Ext. Out"" />
                                                      <LowerDisplayString Value=""1/2"" />
                                                    </AudioOutputRouting>
                                                    <MidiOutputRouting>
                                                      <Target Value=""MidiOut/None"" />
                                                      <UpperDisplayString Value=""None"" />
                                                      <LowerDisplayString Value="""" />
                                                    </MidiOutputRouting>
                                                    <Mixer>
                                                      <LomId Value=""0"" />
                                                      <LomIdView Value=""0"" />
                                                      <IsExpanded Value=""true"" />
                                                      <On>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""true"" />
                                                        <AutomationTarget Id=""1"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <MidiCCOnOffThresholds>
                                                          <Min Value=""64"" />
                                                          <Max Value=""127"" />
                                                        </MidiCCOnOffThresholds>
                                                      </On>
                                                      <ParametersListWrapper LomId=""0"" />
                                                      <LastSelectedTimeableIndex Value=""0"" />
                                                      <LastSelectedClipEnvelopeIndex Value=""0"" />
                                                      <LastPresetRef>
                                                        <Value />
                                                      </LastPresetRef>
                                                      <LockedScripts />
                                                      <IsFolded Value=""false"" />
                                                      <ShouldShowPresetName Value=""true"" />
                                                      <UserName Value="""" />
                                                      <Annotation Value="""" />
                                                      <SourceContext>
                                                        <Value />
                                                      </SourceContext>
                                                      <Sends />
                                                      <Speaker>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""true"" />
                                                        <AutomationTarget Id=""2"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <MidiCCOnOffThresholds>
                                                          <Min Value=""64"" />
                                                          <Max Value=""127"" />
                                                        </MidiCCOnOffThresholds>
                                                      </Speaker>
                                                      <SoloSink Value=""false"" />
                                                      <PanMode Value=""0"" />
                                                      <Pan>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""0"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""-1"" />
                                                          <Max Value=""1"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""3"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""4"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </Pan>
                                                      <SplitStereoPanL>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""-1"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""-1"" />
                                                          <Max Value=""1"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""5"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""6"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </SplitStereoPanL>
                                                      <SplitStereoPanR>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""1"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""-1"" />
                                                          <Max Value=""1"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""7"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""8"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </SplitStereoPanR>
                                                      <Volume>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""1"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""0.0003162277571"" />
                                                          <Max Value=""1.99526238"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""9"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""10"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </Volume>
                                                      <ViewStateSesstionTrackWidth Value=""93"" />
                                                      <CrossFadeState>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""1"" />
                                                        <AutomationTarget Id=""11"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                      </CrossFadeState>
                                                      <SendsListWrapper LomId=""0"" />
                                                      <Tempo>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""120"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""60"" />
                                                          <Max Value=""200"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""12"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""13"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </Tempo>
                                                      <TimeSignature>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""201"" />
                                                        <AutomationTarget Id=""14"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                      </TimeSignature>
                                                      <GlobalGrooveAmount>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""100"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""0"" />
                                                          <Max Value=""131.25"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""15"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""16"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </GlobalGrooveAmount>
                                                      <CrossFade>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""0"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""-1"" />
                                                          <Max Value=""1"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""17"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""18"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </CrossFade>
                                                      <TempoAutomationViewBottom Value=""60"" />
                                                      <TempoAutomationViewTop Value=""200"" />
                                                    </Mixer>
                                                    <FreezeSequencer>
                                                      <AudioSequencer Id=""0"">
                                                        <LomId Value=""0"" />
                                                        <LomIdView Value=""0"" />
                                                        <IsExpanded Value=""true"" />
                                                        <On>
                                                          <LomId Value=""0"" />
                                                          <Manual Value=""true"" />
                                                          <AutomationTarget Id=""19"">
                                                            <LockEnvelope Value=""0"" />
                                                          </AutomationTarget>
                                                          <MidiCCOnOffThresholds>
                                                            <Min Value=""64"" />
                                                            <Max Value=""127"" />
                                                          </MidiCCOnOffThresholds>
                                                        </On>
                                                        <ParametersListWrapper LomId=""0"" />
                                                        <LastSelectedTimeableIndex Value=""0"" />
                                                        <LastSelectedClipEnvelopeIndex Value=""0"" />
                                                        <LastPresetRef>
                                                          <Value />
                                                        </LastPresetRef>
                                                        <LockedScripts />
                                                        <IsFolded Value=""false"" />
                                                        <ShouldShowPresetName Value=""true"" />
                                                        <UserName Value="""" />
                                                        <Annotation Value="""" />
                                                        <SourceContext>
                                                          <Value />
                                                        </SourceContext>
                                                        <ClipSlotList />
                                                        <MonitoringEnum Value=""1"" />
                                                        <Sample>
                                                          <ArrangerAutomation>
                                                            <Events />
                                                            <AutomationTransformViewState>
                                                              <IsTransformPending Value=""false"" />
                                                              <TimeAndValueTransforms />
                                                            </AutomationTransformViewState>
                                                          </ArrangerAutomation>
                                                        </Sample>
                                                        <VolumeModulationTarget Id=""20"">
                                                          <LockEnvelope Value=""0"" />
                                                        </VolumeModulationTarget>
                                                        <TranspositionModulationTarget Id=""21"">
                                                          <LockEnvelope Value=""0"" />
                                                        </TranspositionModulationTarget>
                                                        <GrainSizeModulationTarget Id=""22"">
                                                          <LockEnvelope Value=""0"" />
                                                        </GrainSizeModulationTarget>
                                                        <FluxModulationTarget Id=""23"">
                                                          <LockEnvelope Value=""0"" />
                                                        </FluxModulationTarget>
                                                        <SampleOffsetModulationTarget Id=""24"">
                                                          <LockEnvelope Value=""0"" />
                                                        </SampleOffsetModulationTarget>
                                                        <PitchViewScrollPosition Value=""-1073741824"" />
                                                        <SampleOffsetModulationScrollPosition Value=""-1073741824"" />
                                                        <Recorder>
                                                          <IsArmed Value=""false"" />
                                                          <TakeCounter Value=""1"" />
                                                        </Recorder>
                                                      </AudioSequencer>
                                                    </FreezeSequencer>
                                                    <DeviceChain>
                                                      <Devices />
                                                    </DeviceChain>
                                                  </DeviceChain>
                                                </MasterTrack>
                                                <PreHearTrack>
                                                  <LomId Value=""0"" />
                                                  <LomIdView Value=""0"" />
                                                  <IsContentSelected Value=""false"" />
                                                  <EnvelopeModePreferred Value=""false"" />
                                                  <TrackDelay>
                                                    <Value Value=""0"" />
                                                    <IsValueSampleBased Value=""false"" />
                                                  </TrackDelay>
                                                  <Name>
                                                    <EffectiveName Value=""Master"" />
                                                    <UserName Value="""" />
                                                    <Annotation Value="""" />
                                                    <MemorizedFirstClipName Value="""" />
                                                  </Name>
                                                  <ColorIndex Value=""0"" />
                                                  <AutomationEnvelopes>
                                                    <Envelopes />
                                                  </AutomationEnvelopes>
                                                  <TrackGroupId Value=""-1"" />
                                                  <TrackUnfolded Value=""false"" />
                                                  <DevicesListWrapper LomId=""0"" />
                                                  <ClipSlotsListWrapper LomId=""0"" />
                                                  <ViewData Value=""{}"" />
                                                  <DeviceChain>
                                                    <AutomationLanes>
                                                      <AutomationLanes>
                                                        <AutomationLane Id=""0"">
                                                          <SelectedDevice Value=""0"" />
                                                          <SelectedEnvelope Value=""0"" />
                                                          <IsContentSelected Value=""false"" />
                                                          <LaneHeight Value=""68"" />
                                                        </AutomationLane>
                                                      </AutomationLanes>
                                                      <AreAdditionalAutomationLanesFolded Value=""false"" />
                                                    </AutomationLanes>
                                                    <ClipEnvelopeChooserViewState>
                                                      <SelectedDevice Value=""0"" />
                                                      <SelectedEnvelope Value=""0"" />
                                                      <PreferModulationVisible Value=""false"" />
                                                    </ClipEnvelopeChooserViewState>
                                                    <AudioInputRouting>
                                                      <Target Value=""AudioIn/External/S0"" />
                                                      <UpperDisplayString Value=""Ext. In"" />
                                                      <LowerDisplayString Value=""1/2"" />
                                                    </AudioInputRouting>
                                                    <MidiInputRouting>
                                                      <Target Value=""MidiIn/External.All/-1"" />
                                                      <UpperDisplayString Value=""Ext: All Ins"" />
                                                      <LowerDisplayString Value="""" />
                                                    </MidiInputRouting>
                                                    <AudioOutputRouting>
                                                      <Target Value=""AudioOut/External/S0"" />
                                                      <UpperDisplayString Value=""Ext. Out"" />
                                                      <LowerDisplayString Value=""1/2"" />
                                                    </AudioOutputRouting>
                                                    <MidiOutputRouting>
                                                      <Target Value=""MidiOut/None"" />
                                                      <UpperDisplayString Value=""None"" />
                                                      <LowerDisplayString Value="""" />
                                                    </MidiOutputRouting>
                                                    <Mixer>
                                                      <LomId Value=""0"" />
                                                      <LomIdView Value=""0"" />
                                                      <IsExpanded Value=""true"" />
                                                      <On>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""true"" />
                                                        <AutomationTarget Id=""25"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <MidiCCOnOffThresholds>
                                                          <Min Value=""64"" />
                                                          <Max Value=""127"" />
                                                        </MidiCCOnOffThresholds>
                                                      </On>
                                                      <ParametersListWrapper LomId=""0"" />
                                                      <LastSelectedTimeableIndex Value=""0"" />
                                                      <LastSelectedClipEnvelopeIndex Value=""0"" />
                                                      <LastPresetRef>
                                                        <Value />
                                                      </LastPresetRef>
                                                      <LockedScripts />
                                                      <IsFolded Value=""false"" />
                                                      <ShouldShowPresetName Value=""true"" />
                                                      <UserName Value="""" />
                                                      <Annotation Value="""" />
                                                      <SourceContext>
                                                        <Value />
                                                      </SourceContext>
                                                      <Sends />
                                                      <Speaker>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""true"" />
                                                        <AutomationTarget Id=""26"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <MidiCCOnOffThresholds>
                                                          <Min Value=""64"" />
                                                          <Max Value=""127"" />
                                                        </MidiCCOnOffThresholds>
                                                      </Speaker>
                                                      <SoloSink Value=""false"" />
                                                      <PanMode Value=""0"" />
                                                      <Pan>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""0"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""-1"" />
                                                          <Max Value=""1"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""27"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""28"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </Pan>
                                                      <SplitStereoPanL>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""-1"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""-1"" />
                                                          <Max Value=""1"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""29"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""30"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </SplitStereoPanL>
                                                      <SplitStereoPanR>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""1"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""-1"" />
                                                          <Max Value=""1"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""31"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""32"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </SplitStereoPanR>
                                                      <Volume>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""1"" />
                                                        <MidiControllerRange>
                                                          <Min Value=""0.0003162277571"" />
                                                          <Max Value=""1.99526238"" />
                                                        </MidiControllerRange>
                                                        <AutomationTarget Id=""33"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                        <ModulationTarget Id=""34"">
                                                          <LockEnvelope Value=""0"" />
                                                        </ModulationTarget>
                                                      </Volume>
                                                      <ViewStateSesstionTrackWidth Value=""93"" />
                                                      <CrossFadeState>
                                                        <LomId Value=""0"" />
                                                        <Manual Value=""1"" />
                                                        <AutomationTarget Id=""35"">
                                                          <LockEnvelope Value=""0"" />
                                                        </AutomationTarget>
                                                      </CrossFadeState>
                                                      <SendsListWrapper LomId=""0"" />
                                                    </Mixer>
                                                    <DeviceChain>
                                                      <Devices />
                                                    </DeviceChain>
                                                  </DeviceChain>
                                                </PreHearTrack>
                                                <SendsPre />
                                                <SceneNames>
                                                  <Scene Id=""0"" Value="" 1"">
                                                    <Annotation Value="""" />
                                                    <ColorIndex Value=""0"" />
                                                    <LomId Value=""0"" />
                                                    <ClipSlotsListWrapper LomId=""0"" />
                                                  </Scene>
                                                </SceneNames>
                                                <Transport>
                                                  <PhaseNudgeTempo Value=""10"" />
                                                  <LoopOn Value=""false"" />
                                                  <LoopStart Value=""8"" />
                                                  <LoopLength Value=""16"" />
                                                  <LoopIsSongStart Value=""false"" />
                                                  <CurrentTime Value=""0"" />
                                                  <PunchIn Value=""false"" />
                                                  <PunchOut Value=""false"" />
                                                  <MetronomeTickDuration Value=""0"" />
                                                  <DrawMode Value=""false"" />
                                                </Transport>
                                                <SongMasterValues>
                                                  <SessionScrollerPos X=""0"" Y=""0"" />
                                                </SongMasterValues>
                                                <GlobalQuantisation Value=""4"" />
                                                <AutoQuantisation Value=""0"" />
                                                <Grid>
                                                  <FixedNumerator Value=""1"" />
                                                  <FixedDenominator Value=""16"" />
                                                  <GridIntervalPixel Value=""20"" />
                                                  <Ntoles Value=""2"" />
                                                  <SnapToGrid Value=""true"" />
                                                  <Fixed Value=""false"" />
                                                </Grid>
                                                <ScaleInformation>
                                                  <RootNote Value=""0"" />
                                                  <Name Value=""Major"" />
                                                </ScaleInformation>
                                                <SmpteFormat Value=""0"" />
                                                <TimeSelection>
                                                  <AnchorTime Value=""0"" />
                                                  <OtherTime Value=""0"" />
                                                </TimeSelection>
                                                <SequencerNavigator>
                                                  <BeatTimeHelper>
                                                    <CurrentZoom Value=""0.254945054945054927"" />
                                                  </BeatTimeHelper>
                                                  <ScrollerPos X=""0"" Y=""0"" />
                                                  <ClientSize X=""745"" Y=""490"" />
                                                </SequencerNavigator>
                                                <ViewStateLaunchPanel Value=""false"" />
                                                <ViewStateEnvelopePanel Value=""false"" />
                                                <ViewStateSamplePanel Value=""true"" />
                                                <ContentSplitterProperties>
                                                  <Open Value=""true"" />
                                                  <Size Value=""50"" />
                                                </ContentSplitterProperties>
                                                <ViewStateFxSlotCount Value=""4"" />
                                                <ViewStateSessionMixerHeight Value=""102"" />
                                                <Locators>
                                                  <Locators />
                                                </Locators>
                                                <DetailClipKeyMidis />
                                                <TracksListWrapper LomId=""0"" />
                                                <VisibleTracksListWrapper LomId=""0"" />
                                                <ReturnTracksListWrapper LomId=""0"" />
                                                <ScenesListWrapper LomId=""0"" />
                                                <CuePointsListWrapper LomId=""0"" />
                                                <ChooserBar Value=""1"" />
                                                <Annotation Value="""" />
                                                <SoloOrPflSavedValue Value=""true"" />
                                                <SoloInPlace Value=""true"" />
                                                <CrossfadeCurve Value=""2"" />
                                                <LatencyCompensation Value=""2"" />
                                                <HighlightedTrackIndex Value=""0"" />
                                                <GroovePool>
                                                  <Grooves />
                                                </GroovePool>
                                                <AutomationMode Value=""false"" />
                                                <SnapAutomationToGrid Value=""true"" />
                                                <ArrangementOverdub Value=""false"" />
                                                <ColorSequenceIndex Value=""5"" />
                                                <AutoColorPickerForPlayerAndGroupTracks>
                                                  <NextColorIndex Value=""6"" />
                                                </AutoColorPickerForPlayerAndGroupTracks>
                                                <AutoColorPickerForReturnAndMasterTracks>
                                                  <NextColorIndex Value=""5"" />
                                                </AutoColorPickerForReturnAndMasterTracks>
                                                <ViewData Value=""{}"" />
                                                <MidiFoldIn Value=""false"" />
                                                <MidiPrelisten Value=""false"" />
                                                <UseWarperLegacyHiQMode Value=""false"" />
                                                <VideoWindowRect Top=""-2147483648"" Left=""-2147483648"" Bottom=""-2147483648"" Right=""-2147483648"" />
                                                <ShowVideoWindow Value=""true"" />
                                                <TrackHeaderWidth Value=""93"" />
                                                <ViewStateArrangerHasDetail Value=""true"" />
                                                <ViewStateSessionHasDetail Value=""true"" />
                                                <ViewStateDetailIsSample Value=""false"" />
                                                <ViewStates>
                                                  <SessionIO Value=""-2147483648"" />
                                                  <SessionSends Value=""-2147483648"" />
                                                  <SessionReturns Value=""-2147483648"" />
                                                  <SessionMixer Value=""-2147483648"" />
                                                  <SessionTrackDelay Value=""-2147483648"" />
                                                  <SessionCrossFade Value=""-2147483648"" />
                                                  <SessionShowOverView Value=""-2147483648"" />
                                                  <ArrangerIO Value=""-2147483648"" />
                                                  <ArrangerReturns Value=""-2147483648"" />
                                                  <ArrangerMixer Value=""-2147483648"" />
                                                  <ArrangerTrackDelay Value=""-2147483648"" />
                                                  <ArrangerShowOverView Value=""-2147483648"" />
                                                </ViewStates>
                                              </LiveSet>
                                            </Ableton>
                                            ";

        /// <summary>
        /// Builds the clip document for one audio file, compresses it and saves it next to the
        /// audio as a .alc file. On success the result carries the full path of the new file. Any
        /// exception becomes a failed result holding only the exception message, so callers never
        /// see a throw from here. colorIndex is written as a plain integer into the clip's colour
        /// field.
        /// </summary>
        public static Result<string> WriteALCFile(string name, string soundFilePath, double durationInSeconds,
            double durationBeats, double targetTempo, double sampleRate, int colorIndex)
        {
            // Everything that can throw, from path handling and formatting to compression and disk
            // writes, sits inside this block.
            try
            {
                // Only the bare file name goes into the clip reference, never the directory.
                var fileName = Path.GetFileName(soundFilePath);
                // A fractional rate is cut to its whole part, so 44100.9 becomes 44100. Only this
                // whole value is written to the clip.
                var sampleRateInt = (int)sampleRate;
                // The product is truncated, not rounded, to whole samples. For example, 2.5 s at
                // 44100 Hz gives 110250, and 2.50001 s gives 110250 as well. The product must fit
                // in an int, which is about 13.5 hours at 44100 Hz.
                var durationInSamples = (int)(durationInSeconds * sampleRate);

                // The warp markers run 0 s to 0 beats, then sectime1 to beattime1, then the full
                // length in seconds to durationBeats. The last pair sets how far the whole clip is
                // stretched. For example, 8 s mapped to 16 beats plays at 120 beats per minute.
                var sectime1 = _defaultSecTimeDelta;
                // The end marker uses the caller's durations as given. durationInSeconds and
                // durationBeats must describe the same audio at the target tempo, or the clip
                // stretches to the wrong length.
                var sectime2 = durationInSeconds;

                // The beat position of the first warp marker comes from the same time span as
                // sectime1, given here in microseconds, converted at the target tempo. The audio
                // side (sectime1) and the beat side (beattime1) of this marker therefore describe
                // one point at the wanted tempo.
                var beattime1 = TempoHelper.MicrosecondsToBeats(_defaultSecTimeDeltaMicrosec, targetTempo);
                // durationBeats also sets the clip end, loop end and out marker in the template.
                // The warp end and the clip length therefore always agree.
                var beattime2 = durationBeats;

                // Every number goes through InvariantCulture so the decimal separator is always a
                // point. On a machine whose culture writes "2,5" the program reading the file
                // would misread the values. The name and file name pass through
                // SecurityElement.Escape because they land inside double-quoted XML attributes,
                // where a raw quote, ampersand or angle bracket would break the document. The
                // tokens are distinct, so each Replace touches only its own placeholder. %%NAME%%
                // and %%DURATIONBEATS%% appear several times in the template, and Replace fills
                // every occurrence.
                string xmlstr = _xmlTemplate
                    .Replace("%%SECTIME1%%", sectime1.ToString(CultureInfo.InvariantCulture))
                    .Replace("%%SECTIME2%%", sectime2.ToString(CultureInfo.InvariantCulture))
                    .Replace("%%BEATTIME1%%", beattime1.ToString(CultureInfo.InvariantCulture))
                    .Replace("%%BEATTIME2%%", beattime2.ToString(CultureInfo.InvariantCulture))
                    .Replace("%%NAME%%", SecurityElement.Escape(name))
                    .Replace("%%COLORINDEX%%", colorIndex.ToString())
                    .Replace("%%FILENAME%%", SecurityElement.Escape(fileName))
                    .Replace("%%DURATIONBEATS%%", durationBeats.ToString(CultureInfo.InvariantCulture))
                    .Replace("%%SAMPLERATE%%", sampleRateInt.ToString(CultureInfo.InvariantCulture))
                    .Replace("%%DURATIONINSAMPLES%%", durationInSamples.ToString(CultureInfo.InvariantCulture));

                var fileNoExt = Path.GetFileNameWithoutExtension(soundFilePath);
                // The clip file takes the audio file's directory and base name, so "Drums.wav"
                // becomes "Drums.alc" in the same folder. The clip stores only the bare file name
                // with a relative path flag, so it finds the audio only while the two files sit
                // side by side. If the sound path has no directory part, for example a root path,
                // GetDirectoryName returns null and Path.Combine throws. The catch below turns
                // that into a failed result.
                string abletonFilename = Path.Combine(Path.GetDirectoryName(soundFilePath), fileNoExt);
                var data = Zip(xmlstr);
                var alcFilename = $"{abletonFilename}.alc";
                // WriteAllBytes replaces an existing file of the same name without warning. It is
                // the last step that can fail, so an exception anywhere earlier leaves no file
                // behind.
                File.WriteAllBytes(alcFilename, data);

                return Result.Ok<string>(alcFilename);
            }
            catch (Exception ex)
            {
                // Only the message survives. The exception type and stack trace are dropped at
                // this point.
                return Result.Fail<string>(ex.Message);
            }
        }

        /// <summary>
        /// Returns the UTF-8 bytes of the string wrapped in a gzip stream. A saved clip is a
        /// gzip-compressed XML document.
        /// </summary>
        private static byte[] Zip(string str)
        {
            // Encoding.UTF8.GetBytes writes no byte order mark, so the compressed data starts
            // directly with the XML declaration.
            using (var mso = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            using (var outStream = new MemoryStream())
            {
                // The gzip stream must be disposed before ToArray is read, because disposing
                // writes the final compressed block and the gzip footer. Reading earlier would
                // give a truncated archive. Disposing it also closes outStream, but
                // MemoryStream.ToArray still works on a closed stream.
                using (var gs = new GZipStream(outStream, CompressionMode.Compress))
                    CopyTo(mso, gs);

                return outStream.ToArray();
            }
        }

        /// <summary>
        /// Copies src into dest from src's current position until Read reports the end. Neither
        /// stream is closed or flushed here, so the caller owns both.
        /// </summary>
        private static void CopyTo(Stream src, Stream dest)
        {
            // The buffer size only sets how much moves per pass. Any positive size gives the same
            // output.
            byte[] bytes = new byte[4096];

            int cnt;

            // Read returns 0 only at the end of the stream. A shorter nonzero count is still data,
            // and cnt makes sure only that many bytes are written.
            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }
    }
}
