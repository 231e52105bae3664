<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <!-- Included by the nested-transform test through [[motocoder_dir]], the program's folder. -->
  <xsl:template name="common"><Common/></xsl:template>
</xsl:stylesheet>
