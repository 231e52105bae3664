<?xml version="1.0" encoding="utf-8"?>
<!-- Default template of the ASAP2 generator: turns the serialized A2l model into .a2l text
     (ASAP2 1.6). $asap1b_ccp is the path given with -asap1b; this template writes no IF_DATA. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:param name="asap1b_ccp"/>
  <xsl:variable name="nl" select="'&#10;'"/>

  <xsl:template match="/A2l">
    <xsl:text>ASAP2_VERSION 1 60&#10;</xsl:text>
    <xsl:apply-templates select="Project"/>
  </xsl:template>

  <xsl:template match="Project">
    <xsl:variable name="name">
      <xsl:choose>
        <xsl:when test="string(@Name) != ''"><xsl:value-of select="@Name"/></xsl:when>
        <xsl:otherwise><xsl:value-of select="Modules/Module[1]/@Name"/></xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:value-of select="concat('/begin PROJECT ', $name, ' &quot;&quot;', $nl)"/>
    <xsl:apply-templates select="Modules/Module"/>
    <xsl:text>/end PROJECT&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="Module">
    <xsl:value-of select="concat('  /begin MODULE ', @Name, ' &quot;&quot;', $nl)"/>
    <xsl:apply-templates select="ModCommon"/>
    <xsl:apply-templates select="ModPar"/>
    <xsl:apply-templates select="Characteristics/Characteristic"/>
    <xsl:apply-templates select="Measurements/Measurement"/>
    <xsl:apply-templates select="AxisPts/AxisPts"/>
    <xsl:apply-templates select="CompuMethods/CompuMethod"/>
    <xsl:apply-templates select="CompuVtabs/CompuVtab"/>
    <xsl:apply-templates select="RecordLayouts/RecordLayout"/>
    <xsl:apply-templates select="Functions/Function"/>
    <xsl:text>  /end MODULE&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="ModCommon">
    <xsl:text>    /begin MOD_COMMON ""&#10;</xsl:text>
    <xsl:if test="ByteOrder">
      <xsl:value-of select="concat('      BYTE_ORDER ', ByteOrder/@ByteOrder, $nl)"/>
    </xsl:if>
    <xsl:apply-templates select="AlignmentByte | AlignmentWord | AlignmentLong | AlignmentFloat32 | AlignmentFloat64"/>
    <xsl:text>    /end MOD_COMMON&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="AlignmentWord | AlignmentLong | AlignmentFloat32 | AlignmentFloat64 | AlignmentByte">
    <xsl:variable name="keyword">
      <xsl:choose>
        <xsl:when test="self::AlignmentByte">ALIGNMENT_BYTE</xsl:when>
        <xsl:when test="self::AlignmentWord">ALIGNMENT_WORD</xsl:when>
        <xsl:when test="self::AlignmentLong">ALIGNMENT_LONG</xsl:when>
        <xsl:when test="self::AlignmentFloat32">ALIGNMENT_FLOAT32_IEEE</xsl:when>
        <xsl:otherwise>ALIGNMENT_FLOAT64_IEEE</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:value-of select="concat('      ', $keyword, ' ', @AlignmentBorder, $nl)"/>
  </xsl:template>

  <xsl:template match="ModPar">
    <xsl:text>    /begin MOD_PAR ""&#10;</xsl:text>
    <xsl:for-each select="MemorySegments/MemorySegment">
      <xsl:value-of select="concat('      /begin MEMORY_SEGMENT ', @Name, ' &quot;&quot; ', @PrgType, ' ', @MemoryType,
                                   ' INTERN ', @Address, ' ', @Size, ' -1 -1 -1 -1 -1', $nl)"/>
      <xsl:text>      /end MEMORY_SEGMENT&#10;</xsl:text>
    </xsl:for-each>
    <xsl:text>    /end MOD_PAR&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="Characteristic">
    <xsl:text>    /begin CHARACTERISTIC </xsl:text>
    <xsl:value-of select="@Name"/>
    <xsl:call-template name="long-identifier"/>
    <xsl:value-of select="concat(' ', @Type, ' ', @Address, ' ', @Deposit, ' 0 ', @Conversion, ' ', @LowerLimit, ' ', @UpperLimit, $nl)"/>
    <xsl:call-template name="options"/>
    <xsl:if test="MaxRefresh">
      <xsl:value-of select="concat('      MAX_REFRESH ', MaxRefresh/@ScalingUnit, ' ', MaxRefresh/@Rate, $nl)"/>
    </xsl:if>
    <xsl:if test="Number">
      <xsl:value-of select="concat('      NUMBER ', Number/@Value, $nl)"/>
    </xsl:if>
    <xsl:if test="ReadOnly">
      <xsl:text>      READ_ONLY&#10;</xsl:text>
    </xsl:if>
    <xsl:for-each select="AxisDescrs/AxisDescr">
      <xsl:value-of select="concat('      /begin AXIS_DESCR ', @Attribute, ' ')"/>
      <xsl:call-template name="input-quantity"/>
      <xsl:value-of select="concat(' ', @Conversion, ' ', @MaxAxisPoints, ' ', @LowerLimit, ' ', @UpperLimit, $nl)"/>
      <xsl:if test="@AxisPtsRef">
        <xsl:value-of select="concat('        AXIS_PTS_REF ', @AxisPtsRef, $nl)"/>
      </xsl:if>
      <xsl:if test="FixAxisParList">
        <xsl:text>        /begin FIX_AXIS_PAR_LIST</xsl:text>
        <xsl:for-each select="FixAxisParList/Value">
          <xsl:value-of select="concat(' ', .)"/>
        </xsl:for-each>
        <xsl:text> /end FIX_AXIS_PAR_LIST&#10;</xsl:text>
      </xsl:if>
      <xsl:text>      /end AXIS_DESCR&#10;</xsl:text>
    </xsl:for-each>
    <xsl:text>    /end CHARACTERISTIC&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="Measurement">
    <xsl:text>    /begin MEASUREMENT </xsl:text>
    <xsl:value-of select="@Name"/>
    <xsl:call-template name="long-identifier"/>
    <xsl:value-of select="concat(' ', @DataType, ' ', @Conversion, ' 0 0 ', @LowerLimit, ' ', @UpperLimit, $nl)"/>
    <xsl:if test="EcuAddress">
      <xsl:value-of select="concat('      ECU_ADDRESS ', EcuAddress/@Address, $nl)"/>
    </xsl:if>
    <xsl:call-template name="options"/>
    <xsl:if test="ReadWrite">
      <xsl:text>      READ_WRITE&#10;</xsl:text>
    </xsl:if>
    <xsl:text>    /end MEASUREMENT&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="AxisPts">
    <xsl:text>    /begin AXIS_PTS </xsl:text>
    <xsl:value-of select="@Name"/>
    <xsl:call-template name="long-identifier"/>
    <xsl:value-of select="concat(' ', @Address, ' ')"/>
    <xsl:call-template name="input-quantity"/>
    <xsl:value-of select="concat(' ', @Deposit, ' 0 ', @Conversion, ' ', @MaxAxisPoints, ' ', @LowerLimit, ' ', @UpperLimit, $nl)"/>
    <xsl:if test="ReadOnly">
      <xsl:text>      READ_ONLY&#10;</xsl:text>
    </xsl:if>
    <xsl:text>    /end AXIS_PTS&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="CompuMethod">
    <xsl:value-of select="concat('    /begin COMPU_METHOD ', @Name, ' &quot;&quot; ', @ConversionType, ' ')"/>
    <xsl:call-template name="string">
      <xsl:with-param name="text" select="@Format"/>
    </xsl:call-template>
    <xsl:text> </xsl:text>
    <xsl:call-template name="string">
      <xsl:with-param name="text" select="@Unit"/>
    </xsl:call-template>
    <xsl:value-of select="$nl"/>
    <xsl:if test="Coeffs">
      <xsl:value-of select="concat('      COEFFS_LINEAR ', Coeffs/@A, ' ', Coeffs/@B, $nl)"/>
    </xsl:if>
    <xsl:if test="@CompuTabRef">
      <xsl:value-of select="concat('      COMPU_TAB_REF ', @CompuTabRef, $nl)"/>
    </xsl:if>
    <xsl:text>    /end COMPU_METHOD&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="CompuVtab">
    <xsl:value-of select="concat('    /begin COMPU_VTAB ', @Name, ' &quot;&quot; TAB_VERB ', @NumberValuePairs, $nl)"/>
    <xsl:for-each select="Pair">
      <xsl:value-of select="concat('      ', @InVal, ' ')"/>
      <xsl:call-template name="string">
        <xsl:with-param name="text" select="@OutVal"/>
      </xsl:call-template>
      <xsl:value-of select="$nl"/>
    </xsl:for-each>
    <xsl:text>    /end COMPU_VTAB&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="RecordLayout">
    <xsl:value-of select="concat('    /begin RECORD_LAYOUT ', @Name, $nl)"/>
    <xsl:for-each select="FncValues">
      <xsl:value-of select="concat('      FNC_VALUES ', @Position, ' ', @DataType, ' ', @IndexMode, ' ', @Addressing, $nl)"/>
    </xsl:for-each>
    <xsl:for-each select="AxisPtsX">
      <xsl:value-of select="concat('      AXIS_PTS_X ', @Position, ' ', @DataType, ' ', @IndexIncr, ' ', @Addressing, $nl)"/>
    </xsl:for-each>
    <xsl:text>    /end RECORD_LAYOUT&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="Function">
    <xsl:value-of select="concat('    /begin FUNCTION ', @Name, ' &quot;&quot;', $nl)"/>
    <xsl:call-template name="name-list">
      <xsl:with-param name="keyword" select="'DEF_CHARACTERISTIC'"/>
      <xsl:with-param name="names" select="DefCharacteristics/Name"/>
    </xsl:call-template>
    <xsl:call-template name="name-list">
      <xsl:with-param name="keyword" select="'OUT_MEASUREMENT'"/>
      <xsl:with-param name="names" select="OutMeasurements/Name"/>
    </xsl:call-template>
    <xsl:call-template name="name-list">
      <xsl:with-param name="keyword" select="'SUB_FUNCTION'"/>
      <xsl:with-param name="names" select="SubFunctions/Name"/>
    </xsl:call-template>
    <xsl:text>    /end FUNCTION&#10;</xsl:text>
  </xsl:template>

  <!-- BIT_MASK and MATRIX_DIM of characteristics and measurements -->
  <xsl:template name="options">
    <xsl:if test="BitMask">
      <xsl:value-of select="concat('      BIT_MASK ', BitMask/@Mask, $nl)"/>
    </xsl:if>
    <xsl:if test="MatrixDim">
      <xsl:value-of select="concat('      MATRIX_DIM ', MatrixDim/@X, ' ', MatrixDim/@Y, ' 1', $nl)"/>
    </xsl:if>
  </xsl:template>

  <xsl:template name="name-list">
    <xsl:param name="keyword"/>
    <xsl:param name="names"/>
    <xsl:if test="$names">
      <xsl:value-of select="concat('      /begin ', $keyword)"/>
      <xsl:for-each select="$names">
        <xsl:value-of select="concat(' ', .)"/>
      </xsl:for-each>
      <xsl:value-of select="concat(' /end ', $keyword, $nl)"/>
    </xsl:if>
  </xsl:template>

  <xsl:template name="long-identifier">
    <xsl:text> </xsl:text>
    <xsl:call-template name="string">
      <xsl:with-param name="text" select="@LongIdentifier"/>
    </xsl:call-template>
  </xsl:template>

  <xsl:template name="input-quantity">
    <xsl:choose>
      <xsl:when test="string(@InputQuantity) != ''"><xsl:value-of select="@InputQuantity"/></xsl:when>
      <xsl:otherwise>NO_INPUT_QUANTITY</xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- a quoted ASAP2 string; an inner quote is written as \" -->
  <xsl:template name="string">
    <xsl:param name="text"/>
    <xsl:text>"</xsl:text>
    <xsl:call-template name="escape">
      <xsl:with-param name="text" select="string($text)"/>
    </xsl:call-template>
    <xsl:text>"</xsl:text>
  </xsl:template>

  <xsl:template name="escape">
    <xsl:param name="text"/>
    <xsl:choose>
      <xsl:when test="contains($text, '&quot;')">
        <xsl:value-of select="concat(substring-before($text, '&quot;'), '\&quot;')"/>
        <xsl:call-template name="escape">
          <xsl:with-param name="text" select="substring-after($text, '&quot;')"/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$text"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
