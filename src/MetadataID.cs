/*
 * Names the numeric tag ids found at the start of each metadata block. Both readers pass the raw
 * id to Enum.IsDefined and print the member name when it matches exactly. So renaming a member
 * changes the report text, and changing a value changes which blocks are recognized. The four
 * dimension members are also compared in switch statements that set the sample-block sizes.
 */
namespace PpfParser;

/// <summary>
/// Values fall in three ranges, 0x01xx, 0x02xx and 0x03xx, with gaps such as 0x010A to 0x010E,
/// 0x020C and 0x0213. An id in a gap is not defined, so Parser prints only the number and
/// LayoutParser prints the name stored in the block.
/// </summary>
public enum MetadataID
{
    /// <summary>
    /// A block whose id is 0 matches this member and is labelled None.
    /// </summary>
    None = 0x00,
    /// <summary>
    /// The trailing decimal comments equal the hex literals, and they are the numbers seen in the
    /// reports, since both readers write the id as a decimal int.
    /// </summary>
    SectionTitle = 0x0102, // 258
    ProfilingInstrumentID = 0x0103, // 259
    VehicleID = 0x0104, // 260
    DateDataCollected = 0x0105, // 261
    TimeDataCollected = 0x0106, // 262
    ProfilerOperatorName = 0x0107, // 263
    VehicleSpeed = 0x0108, // 264
    OriginalFile = 0x0109, // 265
    AgencyName = 0x010F, // 271
    AgencyNumber = 0x0110, // 272
    CountyName = 0x0111, // 273
    CountyNumber = 0x0112, // 274
    NearbyCity = 0x0113, // 275
    Roadway = 0x0119, // 281
    LaneID = 0x011A, // 282
    BeginStation = 0x011B, // 283
    BeginRefMarker = 0x011C, // 284
    PavementSurface = 0x011D, // 285
    Direction = 0x011E, // 286
    EndStation = 0x011F, // 287
    EndRefMarker = 0x0120, // 288
    AmbientTemp = 0x0123, // 291
    SurfaceTemp = 0x0124, // 292
    ClimaticConditions = 0x0125, // 293
    DataHistory = 0x0126, // 294
    DateLastModified = 0x0127, // 295
    TimeLastModified = 0x0128, // 296
    DateImported = 0x0129, // 297
    TimeImported = 0x012A, // 298
    RunNumber = 0x012B, // 299
    ProfilerType = 0x012C, // 300
    CountryName = 0x012D, // 301
    StateProvinceName = 0x012E, // 302
    WindSpeed = 0x012F, // 303
    WindDirection = 0x0130, // 304
    ThumbnailImage = 0x0131, // 305
    StartMilepost = 0x0132, // 306
    StopMilepost = 0x0133, // 307
    ProfilerDirection = 0x0134, // 308
    FileKey = 0x0135, // 309
    ProfileKeys = 0x0136, // 310
    SectionKeys = 0x0137, // 311
    SectionNames = 0x0138, // 312
    Comments = 0x0139, // 313
    DefaultSectionKey = 0x013A, // 314
    OriginalFileKey = 0x013B, // 315
    CoordinateSystem = 0x013C, // 316
    UTMZone = 0x013D, // 317
    StartLongitude = 0x013E, // 318
    StartLatitude = 0x013F, // 319
    StartElevation = 0x0140, // 320
    StopLongitude = 0x0141, // 321
    StopLatitude = 0x0142, // 322
    StopElevation = 0x0143, // 323
    Hemisphere = 0x0144, // 324
    RouteImage = 0x0145, // 325
    /// <summary>
    /// Both readers take the sizes of the sample blocks from the values of these four tags.
    /// </summary>
    NumLongChannels = 0x0200, // 512
    NumTransverseChannels = 0x0201, // 513
    NumLongPoints = 0x0202, // 514
    NumTransversePoints = 0x0203, // 515
    /// <summary>
    /// SampleInterval and the members after it get no special handling; their values are only
    /// printed or skipped like any other block.
    /// </summary>
    SampleInterval = 0x0204, // 516
    DistanceBetweenTransversePoints = 0x0205, // 517
    LongSensorSpacing = 0x0206, // 518
    TransverseSensorSpacing = 0x0207, // 519
    LongSensorNames = 0x0208, // 520
    TransverseSensorNames = 0x0209, // 521
    LongDataStorageFormat = 0x020A, // 522
    ChannelType = 0x020B, // 523
    DistanceOffset = 0x020D, // 525
    ProfileStartIndex = 0x020E, // 526
    ProfileStopIndex = 0x020F, // 527
    EventMarkerIndex = 0x0210, // 528
    EventMarkerText = 0x0211, // 529
    EventMarkerType = 0x0212, // 530
    EventMarkerLongitude = 0x0214, // 532
    EventMarkerLatitude = 0x0215, // 533
    EventMarkerAltitude = 0x0216, // 534
    LoggedCoordinateX = 0x0217, // 535
    LoggedCoordinateY = 0x0218, // 536
    LoggedCoordinateDistance = 0x021A, // 538
    RouteCoordinateX = 0x021B, // 539
    RouteCoordinateY = 0x021C, // 540
    LoggedCoordinateZ = 0x021D, // 541
    RouteCoordinateZ = 0x021E, // 542
    StartLongitudeHighPrecision = 0x021F, // 543
    StartLatitudeHighPrecision = 0x0220, // 544
    StopLongitudeHighPrecision = 0x0221, // 545
    StopLatitudeHighPrecision = 0x0222, // 546
    EventMarkerLongitudeHighPrecision = 0x0223, // 547
    EventMarkerLatitudeHighPrecision = 0x0224, // 548
    EventMarkerAltitudeHighPrecision = 0x0225, // 549
    LoggedCoordinateLongitudeHighPrecision = 0x0226, // 550
    LoggedCoordinateLatitudeHighPrecision = 0x0227, // 551
    LoggedCoordinateDistanceHighPrecision = 0x0228, // 552
    RouteCoordinateLongitudeHighPrecision = 0x0229, // 553
    RouteCoordinateLatitudeHighPrecision = 0x022A, // 554
    LoggedCoordinateElevationHighPrecision = 0x022B, // 555
    RouteCoordinateElevationHighPrecision = 0x022C, // 556
    LongitudinalSpeed = 0x022D, // 557
    LongitudinalSpeedLocation = 0x022E, // 558
    JointProfileIndex = 0x022F, // 559
    JointLocationIndex = 0x0230, // 560
    JointType = 0x0231, // 561
    /// <summary>
    /// Like the 0x01xx group, the 0x03xx members serve only to label blocks.
    /// </summary>
    LongUnit = 0x0300, // 768
    ElevationUnit = 0x0301, // 769
    SpeedUnit = 0x0302, // 770
    TempUnit = 0x0303, // 771
    SensorSpacingUnit = 0x0304, // 772
}
